/*
 * A tooltip popup that shows an item's name and description, plus the recipe that makes it:
 * required skill and level, production time, required level and producing facility. Initialize
 * stores the anchor and offset and fills all the labels. Update then repositions the popup every
 * frame to follow the anchor.
 */
using UnityEngine;

public class InventoryItemDetailUI : BaseUI
{
	[SerializeField] UILabel itemNameLabel;
	[SerializeField] UILabel descriptionLabel;
	[SerializeField] UILabel skillLabel;
	[SerializeField] UILabel produceDurationLabel;
	[SerializeField] UILabel requiredLevelLabel;
	[SerializeField] UILabel facilityNameLabel;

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

		// UpdateRecipeView uses the recipe without a null check, so items shown here are expected
		// to have one.
		MstItemRecipe recipe = MstItemRecipe.FindByMstItemID(mstItem.id);
		UpdateRecipeView(recipe);
	}

	void UpdateRecipeView(MstItemRecipe recipe)
	{
		string skillText;
		// A missing skill type and a level of zero both show the localized "none" name; the level
		// text is appended in either case.
		if (recipe.skillType == null || recipe.RequiredSkillLevel == 0)
		{
			skillText = Localization.Get("SkillName.None");
		}
		else
		{
			skillText = Skill.GetName((Skill.Type)recipe.skillType);
		}

		// 作業毎のスキル範囲で文字色を変える
		var skillLebelText = Skill.GetSkillLevelText(recipe.RequiredSkillLevel);
		skillLabel.text = skillText + skillLebelText;
		skillLabel.color = recipe.isSkillOk(SingletonBehaviour<AvatarManager>.Instance.Workers)
			? Color.black
			: Color.red;
		// Zero or negative values show "-" instead of a time or a level.
		produceDurationLabel.text = recipe.requiredDuration > 0 ? GameTimeHelper.GetTimeText((int)recipe.CompleteSeconds(null)) : "-";
		requiredLevelLabel.text = recipe.requiredLevel > 0 ? recipe.requiredLevel.ToString() : "-";


		// Costume patterns show "-" for the facility. Other recipes show the facility name, or
		// question marks when no facility id is set.
		if (recipe.MstItem.IsCostumePattern)
		{
			facilityNameLabel.text = "-";
		}
		else
		{
			if (recipe.mstFacilityId != null)
			{
				MstFacility mstFacility = MstFacility.FindByID((int)recipe.mstFacilityId);
				facilityNameLabel.text = mstFacility.name;
			}
			else
			{
				facilityNameLabel.text = "？？？";
			}
		}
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
