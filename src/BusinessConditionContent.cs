/*
 * Fills one row that describes a single business request condition. Initialize picks a category
 * title and a value display from the condition's requirement. Ability and age requirements show a
 * localized bound text, or a two-value range when a second condition is passed in. Skill
 * requirements show a star count instead of text, and gender and marriage show a fixed localized
 * choice. The stored condition is exposed so a parent list can find paired conditions and merge
 * them into one row.
 */
using System;
using UnityEngine;

public class BusinessConditionContent : MonoBehaviour
{
	[SerializeField]
	private UILabel categoryLabel;

	[SerializeField]
	private UILabel limitValueLabel;

	[SerializeField]
	private LevelStars stars;

	[SerializeField]
	private GameObject starObj;

	/// <summary>
	/// Last condition passed to Initialize; when a row merges a pair, this is the one passed first.
	/// </summary>
	private EvtBusiness.EvtBusinessRequest.Condition condition;

	public EvtBusiness.EvtBusinessRequest.Condition Condition => condition;

	/// <summary>
	/// A minCondition turns the row into a range. For example, condition.value 50 with
	/// minCondition.value 21 shows "50" and "20", because one is subtracted from the min value.
	/// Skill, gender and marriage cases ignore minCondition. A requirement not listed in the switch
	/// changes nothing beyond the stored condition.
	/// </summary>
	public void Initialize(EvtBusiness.EvtBusinessRequest.Condition condition, EvtBusiness.EvtBusinessRequest.Condition? minCondition = null)
	{
		this.condition = condition;
		switch (condition.requirement)
		{
		case EvtBusiness.EvtBusinessRequest.Condition.Requirement.Vitality:
			if (minCondition.HasValue)
			{
				SetBetweenAbilityView(condition.value.ToString(), (minCondition.Value.value - 1).ToString());
			}
			else
			{
				SetAbilityView(condition.value.ToString(), condition.IsUpper);
			}
			categoryLabel.text = Localization.Get("Common.Avatar.Ability.Vitality");
			break;
		case EvtBusiness.EvtBusinessRequest.Condition.Requirement.Intelligence:
			if (minCondition.HasValue)
			{
				SetBetweenAbilityView(condition.value.ToString(), (minCondition.Value.value - 1).ToString());
			}
			else
			{
				SetAbilityView(condition.value.ToString(), condition.IsUpper);
			}
			categoryLabel.text = Localization.Get("Common.Avatar.Ability.Intelligence");
			break;
		case EvtBusiness.EvtBusinessRequest.Condition.Requirement.Charm:
			if (minCondition.HasValue)
			{
				SetBetweenAbilityView(condition.value.ToString(), (minCondition.Value.value - 1).ToString());
			}
			else
			{
				SetAbilityView(condition.value.ToString(), condition.IsUpper);
			}
			categoryLabel.text = Localization.Get("Common.Avatar.Ability.Charm");
			break;
		case EvtBusiness.EvtBusinessRequest.Condition.Requirement.Personality:
			if (minCondition.HasValue)
			{
				SetBetweenAbilityView(condition.value.ToString(), (minCondition.Value.value - 1).ToString());
			}
			else
			{
				SetAbilityView(condition.value.ToString(), condition.IsUpper);
			}
			categoryLabel.text = Localization.Get("Common.Avatar.Ability.Personality");
			break;
		case EvtBusiness.EvtBusinessRequest.Condition.Requirement.Farming:
			SetSkillView(condition.value);
			categoryLabel.text = Skill.GetName(Skill.Type.Farming);
			break;
		case EvtBusiness.EvtBusinessRequest.Condition.Requirement.Fishing:
			SetSkillView(condition.value);
			categoryLabel.text = Skill.GetName(Skill.Type.Fishing);
			break;
		case EvtBusiness.EvtBusinessRequest.Condition.Requirement.Hunting:
			SetSkillView(condition.value);
			categoryLabel.text = Skill.GetName(Skill.Type.Hunting);
			break;
		case EvtBusiness.EvtBusinessRequest.Condition.Requirement.Mining:
			SetSkillView(condition.value);
			categoryLabel.text = Skill.GetName(Skill.Type.Mining);
			break;
		case EvtBusiness.EvtBusinessRequest.Condition.Requirement.Smithing:
			SetSkillView(condition.value);
			categoryLabel.text = Skill.GetName(Skill.Type.Smithing);
			break;
		case EvtBusiness.EvtBusinessRequest.Condition.Requirement.Cooking:
			SetSkillView(condition.value);
			categoryLabel.text = Skill.GetName(Skill.Type.Cooking);
			break;
		case EvtBusiness.EvtBusinessRequest.Condition.Requirement.Tailoring:
			SetSkillView(condition.value);
			categoryLabel.text = Skill.GetName(Skill.Type.Tailoring);
			break;
		case EvtBusiness.EvtBusinessRequest.Condition.Requirement.Age:
			if (minCondition.HasValue)
			{
				SetBetweenAbilityView(condition.value.ToString(), (minCondition.Value.value - 1).ToString());
			}
			else
			{
				// Only the single-bound age view wraps the number in the age text; the range
				// branch above shows bare numbers.
				SetAbilityView(Localization.Format("Common.Avatar.AgeText", condition.value), condition.IsUpper);
			}
			categoryLabel.text = Localization.Get("Common.AgeLabel.Text");
			break;
		case EvtBusiness.EvtBusinessRequest.Condition.Requirement.Gender:
			// Value 0 selects the male text and any other value selects the female text.
			limitValueLabel.text = ((condition.value == 0) ? Localization.Get("BusinessConditionContent.Gender.Male") : Localization.Get("BusinessConditionContent.Gender.Female"));
			categoryLabel.text = Localization.Get("BusinessConditionContent.Gender.Title");
			starObj.SetActive(value: false);
			break;
		case EvtBusiness.EvtBusinessRequest.Condition.Requirement.Marry:
			// Value 0 selects the not-married text and any other value selects the married text.
			limitValueLabel.text = ((condition.value == 0) ? Localization.Get("BusinessConditionContent.Marry.NotMarry") : Localization.Get("BusinessConditionContent.Marry.Married"));
			categoryLabel.text = Localization.Get("BusinessConditionContent.Marry.Title");
			starObj.SetActive(value: false);
			break;
		}
	}

	/// <summary>
	/// The localization key ends in Upper or Lower depending on isUpper, so each bound direction
	/// has its own wording, with the value as its only argument.
	/// </summary>
	private void SetAbilityView(string valueText, bool isUpper)
	{
		string keySuffixupper = (isUpper ? "Upper" : "Lower");
		limitValueLabel.text = Localization.Format("BusinessConditionContent.RequireValue." + keySuffixupper, valueText);
		starObj.SetActive(value: false);
	}

	private void SetBetweenAbilityView(string maxValueText, string minValueText)
	{
		// The max value is the format's first argument and the min value is its second.
		limitValueLabel.text = Localization.Format("BusinessConditionContent.RequireValue.Bitween", maxValueText, minValueText);
		starObj.SetActive(value: false);
	}

	/// <summary>
	/// Skill rows hide the value label and show stars instead; unlike the other views, this leaves
	/// starObj as it is.
	/// </summary>
	private void SetSkillView(int skillLevel)
	{
		limitValueLabel.enabled = false;
		stars.SetSprites(skillLevel);
	}
}
