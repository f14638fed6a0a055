/*
 * Creates its InheritSelectView the first time View is read and makes it the root UI. Later reads
 * return that same instance.
 */
using UnityEngine;

public class InheritSelectWindow : WindowUI{
    InheritSelectView listView;
    public InheritSelectView View
    {
        get{
            if (listView == null)
            {
                listView = SingletonBehaviour<UIManager>.Instance.GenerateUI<InheritSelectView>("InheritSelectView");
                SetRootUI(listView);
            }
            return listView;
            
        }
    }
}
