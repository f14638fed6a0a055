/// <summary>
/// Builds the localized ability or skill label shown for a power-up item from its category. The
/// Common, Male and Female variants of each category share one label, and skill items get an extra
/// localized skill word appended.
/// </summary>
public class ItemHelper
{
    /// <summary>
    /// The result is never null, because every branch assigns a string before the skill suffix is
    /// added.
    /// </summary>
    public static string PowerUpLabel(MstItem mst)
    {
        string s = null;

        switch (mst.category)
        {
            // Ability categories (vitality, intelligence, charm, personality) map to Ability keys,
            // and the categories below them map to Skill keys.
            case ItemCategory.VitalityCommon:
            case ItemCategory.VitalityMale:
            case ItemCategory.VitalityFemale:
                s = Localization.Get("Common.Avatar.Ability.Vitality");
                break;
            case ItemCategory.IntelligenceCommon:
            case ItemCategory.IntelligenceMale:
            case ItemCategory.IntelligenceFemale:
                s = Localization.Get("Common.Avatar.Ability.Intelligence");
                break;
            case ItemCategory.CharmCommon:
            case ItemCategory.CharmMale:
            case ItemCategory.CharmFemale:
                s = Localization.Get("Common.Avatar.Ability.Charm");
                break;
            case ItemCategory.PersonalityCommon:
            case ItemCategory.PersonalityMale:
            case ItemCategory.PersonalityFemale:
                s = Localization.Get("Common.Avatar.Ability.Personality");
                break;
            case ItemCategory.FarmingCommon:
            case ItemCategory.FarmingMale:
            case ItemCategory.FarmingFemale:
                s = Localization.Get("Common.Avatar.Skill.Farming");
                break;
            case ItemCategory.FishingCommon:
            case ItemCategory.FishingMale:
            case ItemCategory.FishingFemale:
                s = Localization.Get("Common.Avatar.Skill.Fishing");
                break;
            case ItemCategory.HuntingCommon:
            case ItemCategory.HuntingMale:
            case ItemCategory.HuntingFemale:
                s = Localization.Get("Common.Avatar.Skill.Hunting");
                break;
            case ItemCategory.MiningCommon:
            case ItemCategory.MiningMale:
            case ItemCategory.MiningFemale:
                s = Localization.Get("Common.Avatar.Skill.Mining");
                break;
            case ItemCategory.SmithingCommon:
            case ItemCategory.SmithingMale:
            case ItemCategory.SmithingFemale:
                s = Localization.Get("Common.Avatar.Skill.Smithing");
                break;
            case ItemCategory.CookingCommon:
            case ItemCategory.CookingMale:
            case ItemCategory.CookingFemale:
                s = Localization.Get("Common.Avatar.Skill.Cooking");
                break;
            case ItemCategory.TailoringCommon:
            case ItemCategory.TailoringMale:
            case ItemCategory.TailoringFemale:
                s = Localization.Get("Common.Avatar.Skill.Tailoring");
                break;
            // Categories outside this list give an empty base, so a skill item in such a category
            // returns only the appended skill word.
            default:
                s = string.Empty;
                break;
        }

        // Example: a FishingMale item with IsSkillItem set returns the Fishing label followed
        // directly by the Common.Avatar.Skill text, with no separator added here.
        if (mst.IsSkillItem) s += Localization.Get("Common.Avatar.Skill");

        return s;
    }
}
