/*
 * Window that creates one AdoptedChildSelectView on first access to View and sets it as its root
 * UI.
 */
using UnityEngine;

public class AdoptedChildSelectWindow : WindowUI
{
    AdoptedChildSelectView listView;

    public AdoptedChildSelectView View
    {
        get
        {
            if (listView == null)
            {
                listView = UIManager.Instance.GenerateUI<AdoptedChildSelectView>("AdoptedChildSelectView");
                SetRootUI(listView);
            }
            return listView;
        }
    }
}
