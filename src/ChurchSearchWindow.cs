/*
 * Lazily builds the condition view the first time View is read and makes it this window's root;
 * later reads return the same instance.
 */
using UnityEngine;

public class ChurchSearchWindow : WindowUI
{
    private ChurchSearchView listView;

    public ChurchSearchView View
    {
        get
        {
            if (listView == null)
            {
                listView = SingletonBehaviour<UIManager>.Instance.GenerateUI<ChurchSearchView>("ChurchSearchView");
                SetRootUI(listView); // 結婚画面の検索条件を開く
            }
            return listView;
        }
    }
}
