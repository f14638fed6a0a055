/*
 * Lists one button per age range in the given table; pressing one sends that range through the set
 * callback and closes the view with OnBackButton. Each button is also added to the inherited lock
 * list.
 */
using System;
using UnityEngine;

/// <summary>
/// 年齢指定コンポネント
/// </summary>
public class ChurchSelectAgeView : ChurchSelectUI
{
    [SerializeField]
    private Prefab labelButtonPrefab = null;

    [SerializeField]
    private UIGrid contentsGrid = null;

    [SerializeField]
    private UIScrollView scrollView = null;

    public Action<int, int> set;

    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="table"></param>
    public void Initialize(ChurchAgeRange[] table)
    {
        // Name prefix counts down from the table length, so with six ranges the first button is
        // named "6…" and the last "1…".
        int sort = table.Length;
        //全ての検索範囲をボタンにして、ボタンを押したらテーブル中の年齢範囲が
        //コールバックに渡されてくる
        foreach (ChurchAgeRange range in table)
        {
            GameObject obj = Util.InstantiateTo(contentsGrid.gameObject, labelButtonPrefab);
            obj.name = sort + obj.name;
            ChurchSelectLabelButton labelButton = obj.GetComponent<ChurchSelectLabelButton>();
            labelButton.Initialize(range.min, range.max);
            UIButton button = obj.GetComponent<UIButton>();
            // GenerateMethod builds a separate closure for each range, so every button reports its
            // own min and max.
            button.onClick.Add(new EventDelegate(GenerateMethod(range)));
            lockButtons.Add(button);
            sort--;
        }
        contentsGrid.repositionNow = true;
        scrollView.ResetPosition();
    }

    private EventDelegate.Callback GenerateMethod(ChurchAgeRange range)
    {
        return () =>
        {
            if (set != null)
            {
                set(range.min, range.max);
            }
            // Back runs even when no callback was set.
            OnBackButton();
        };
    }
}
