/*
 * A tooltip popup for items that raise an ability or skill. It shows the item's name, description
 * and gender restriction, which stat it raises, by how much, and up to what limit. Initialize
 * stores the anchor and offset and fills the labels, and Update moves the popup to follow the
 * anchor every frame.
 */
using UnityEngine;

public class ParamUpItemDetailUI : BaseUI
{
	[SerializeField] UILabel itemNameLabel;
	[SerializeField] UILabel descriptionLabel;
	[SerializeField] UILabel paramPowerLabel;
	[SerializeField] UILabel limitValueLabel;
	[SerializeField] UISprite maleIconSprite;
	[SerializeField] UISprite femaleIconSprite;

	Transform target;
	Vector3 offset;

	void Update()
	{
		ApplyPosition();
	}

	public void Initialize(MstItem mstItem, Transform target, Vector3 offset)
	{
		this.target = target;
		this.offset = offset;

		itemNameLabel.text = mstItem.name;
		descriptionLabel.text = mstItem.description;

		SetGenderIcon(mstItem);
		UpdateEffectivenessView(mstItem);
	}

	void SetGenderIcon(MstItem mstItem)
	{
		// Each icon is driven by its own flag, so when neither flag is set, neither icon shows.
		maleIconSprite.gameObject.SetActive(mstItem.IsUsableOnlyMale);
		femaleIconSprite.gameObject.SetActive(mstItem.IsUsableOnlyFemale);
	}

	void UpdateEffectivenessView(MstItem mstItem)
	{
		// Formats with an explicit sign: 3 gives "+3", -2 gives "-2" and 0 gives "+0".
		string strPower = mstItem.power.ToString("+0;-0");
		// Appends まで to the limit; e.g. a limit of 50 gives "50まで".
		string strLimit = mstItem.limitValue + "まで";
		string strStatusName = "";

		// The common, male and female variants of each category share one label. Ability stats use
		// a localized name, and skills use the skill name followed by "Lv". For example, a Farming
		// item with power 2 and limit 10 shows the farming name and "Lv" before both "+2" and
		// "10まで".
		switch (mstItem.category)
		{
			case ItemCategory.VitalityCommon:
			case ItemCategory.VitalityMale:
			case ItemCategory.VitalityFemale:
				strStatusName = Localization.Get("Common.Avatar.Ability.Vitality");
				break;
			case ItemCategory.IntelligenceCommon:
			case ItemCategory.IntelligenceMale:
			case ItemCategory.IntelligenceFemale:
				strStatusName = Localization.Get("Common.Avatar.Ability.Intelligence");
				break;
			case ItemCategory.CharmCommon:
			case ItemCategory.CharmMale:
			case ItemCategory.CharmFemale:
				strStatusName = Localization.Get("Common.Avatar.Ability.Charm");
				break;
			case ItemCategory.PersonalityCommon:
			case ItemCategory.PersonalityMale:
			case ItemCategory.PersonalityFemale:
				strStatusName = Localization.Get("Common.Avatar.Ability.Personality");
				break;

			case ItemCategory.FarmingCommon:
			case ItemCategory.FarmingMale:
			case ItemCategory.FarmingFemale:
				strStatusName = Skill.GetName(Skill.Type.Farming) + "Lv";
				break;
			case ItemCategory.FishingCommon:
			case ItemCategory.FishingMale:
			case ItemCategory.FishingFemale:
				strStatusName = Skill.GetName(Skill.Type.Fishing) + "Lv";
				break;
			case ItemCategory.HuntingCommon:
			case ItemCategory.HuntingMale:
			case ItemCategory.HuntingFemale:
				strStatusName = Skill.GetName(Skill.Type.Hunting) + "Lv";
				break;
			case ItemCategory.MiningCommon:
			case ItemCategory.MiningMale:
			case ItemCategory.MiningFemale:
				strStatusName = Skill.GetName(Skill.Type.Mining) + "Lv";
				break;
			case ItemCategory.SmithingCommon:
			case ItemCategory.SmithingMale:
			case ItemCategory.SmithingFemale:
				strStatusName = Skill.GetName(Skill.Type.Smithing) + "Lv";
				break;
			case ItemCategory.CookingCommon:
			case ItemCategory.CookingMale:
			case ItemCategory.CookingFemale:
				strStatusName = Skill.GetName(Skill.Type.Cooking) + "Lv";
				break;
			case ItemCategory.TailoringCommon:
			case ItemCategory.TailoringMale:
			case ItemCategory.TailoringFemale:
				strStatusName = Skill.GetName(Skill.Type.Tailoring) + "Lv";
				break;

			// Any other category leaves the stat name empty, so the labels show only the signed
			// power and the limit.
			default:
				//能力値と職業レベル以外のアイテムは表示しない想定
				strStatusName = string.Empty;
				break;
		}

		//効力LABEL
		paramPowerLabel.text = strStatusName + strPower;
		//リミット値LABEL
		limitValueLabel.text = strStatusName + strLimit;
	}

	void ApplyPosition()
	{
		if (target == null)
		{
			return;
		}

		var pos = transform.parent.InverseTransformPoint(target.position);
		pos += offset;
		transform.localPosition = pos;
	}
}
