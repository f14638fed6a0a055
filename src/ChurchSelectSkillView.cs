/*
 * Lists one button for each pair of skill type and level and sends the chosen pair through the set
 * callback before closing. Types are the casts of 1 through 7 and levels run from levelMin to
 * levelMax. A separate none button clears the slot.
 */
using System;
using UnityEngine;

/// <summary>
/// スキル選択子ビュー
/// </summary>
public class ChurchSelectSkillView : ChurchSelectUI
{
    // スキルレベル最小値
    private const int levelMin = 1;
    // スキルレベル最大値
    private const int levelMax = 3;
    [SerializeField]
    private Prefab labelButtonPrefab = null;

    [SerializeField]
    private UIGrid contentsGrid = null;

    [SerializeField]
    private UIScrollView scrollView = null;

    public Action<Skill.Type, int> set;

    /// <summary>
    /// 初期化
    /// </summary>
    public void Initialize()
    {
        // Running counter for name prefixes, shared across both loops.
        int sort = 1;
        //スキルとレベル全てをボタンにして、ボタンを押したら
        //スキルとレベルのペアがコールバックに渡されてくる
        for (int i = 1; i <= 7; ++i)
        {
            for (int j = levelMin; j <= levelMax; j++)
            {
                GameObject obj = Util.InstantiateTo(contentsGrid.gameObject, labelButtonPrefab);
                ChurchSelectLabelButton labelButton = obj.GetComponent<ChurchSelectLabelButton>();
                labelButton.Initialize((Skill.Type)i, j);
                obj.name = sort.ToString("D4") + "_" + obj.name;
                sort++;
                UIButton button = obj.GetComponent<UIButton>();
                // Each closure captures its own type and level.
                button.onClick.Add(new EventDelegate(GenerateMethod((Skill.Type)i, j)));
                lockButtons.Add(button);
            }
        }
        contentsGrid.repositionNow = true;
        scrollView.ResetPosition();
    }

    private EventDelegate.Callback GenerateMethod(Skill.Type type, int level)
    {
        return () =>
        {
            if (set != null)
            {
                set(type, level);
            }
            OnBackButton();
        };
    }

    /// <summary>
    /// なしボタン
    /// </summary>
    public void OnNoneButton()
    {
        // Sends TypeCount with level 0, which SkillText shows as "-----".
        if (set != null)
        {
            set(Skill.Type.TypeCount, 0);
        }
        OnBackButton();
    }
}
