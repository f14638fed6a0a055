using UnityEngine;

/// <summary>
/// 子セレクトビュー式で出すボタン(見えない)
/// </summary>
public class ChurchSelectLabelButton : MonoBehaviour
{
    [SerializeField]
    private UILabel label = null;

    /// <summary>
    /// 年齢系の初期化
    /// </summary>
    /// <param name="min"></param>
    /// <param name="max"></param>
    public void Initialize(int min, int max)
    {
        // Only pairs from ageRangeTable show as a range; anything else shows "-----".
        label.text = ChurchSearchParameter.AgeRangeText(min, max);
        return;
    }

    /// <summary>
    /// 家系(等級)の初期化
    /// </summary>
    /// <param name="category"></param>
    public void Initialize(RankCategory category)
    {
        label.text = MstRank.GetCategoryName(category);
        return;
    }

    /// <summary>
    /// スキル系の初期化
    /// </summary>
    /// <param name="type"></param>
    /// <param name="level"></param>
    public void Initialize(Skill.Type type, int level)
    {
        // Level 0 shows "-----", which is how the "none" choice is displayed.
        label.text = ChurchSearchParameter.SkillText(type, level);
        return;
    }
}
