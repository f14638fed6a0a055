/*
 * Lists one button per rank category value and passes the chosen value to the set callback, then
 * closes the view. The buttons are also added to the inherited lock list.
 */
using System;
using UnityEngine;

/// <summary>
/// 家柄を選ぶ（等級限定？）子ビュー
/// </summary>

public class ChurchSelectRankView : ChurchSelectUI
{
    [SerializeField]
    private Prefab labelButtonPrefab = null;

    [SerializeField]
    private UIGrid contentsGrid = null;

    [SerializeField]
    private UIScrollView scrollView = null;

    public Action<RankCategory> set;

    /// <summary>
    /// 初期化
    /// </summary>
    public void Initialize()
    {
        // Values 0 through 5 are cast to RankCategory; button names get prefixes counting down
        // from "6" to "1".
        int count = 6;
        int sort = count;
        //全ての等級をボタンにして、ボタンを押したら
        //家柄(RankCategory)がコールバックに渡されてくる
        for (int i = 0; i < count; i++)
        {
            GameObject obj = Util.InstantiateTo(contentsGrid.gameObject, labelButtonPrefab);
            obj.name = sort + obj.name;
            ChurchSelectLabelButton labelButton = obj.GetComponent<ChurchSelectLabelButton>();
            labelButton.Initialize((RankCategory)i);
            UIButton button = obj.GetComponent<UIButton>();
            // Each closure captures its own category value.
            button.onClick.Add(new EventDelegate(GenerateMethod((RankCategory)i)));
            lockButtons.Add(button);
            sort--;
        }
        contentsGrid.repositionNow = true;
        scrollView.ResetPosition();
    }

    private EventDelegate.Callback GenerateMethod(RankCategory category)
    {
        return () =>
        {
            if (set != null)
            {
                set(category);
            }
            OnBackButton();
        };
    }
}
