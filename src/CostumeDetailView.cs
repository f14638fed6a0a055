/*
 * Shows a costume's name, tailoring requirement, craft time and gender icon in a popup that
 * follows a target transform every frame. Depending on the mode passed to Initialize, it also
 * shows either the recipe's ingredient list or a description. Initialize looks up the recipe once
 * and hands it to both the label builder and the ingredient builder. Update then keeps the panel
 * anchored through ApplyPosition, using the stored target and the public offset. ChangePivot can
 * be called on its own to move the main panel to one of two preset local positions.
 */
using System;
using UnityEngine;

public class CostumeDetailView : BaseUI
{
	public enum Pivot
	{
		Left,
		Right,
	}

	public enum ShowType
	{
		Ingredient,
		Description
	}

	[SerializeField] Prefab ingredientItemPrefab;
	[SerializeField] UIGrid grid;
	[SerializeField] Transform leftPosition;
	[SerializeField] Transform rightPosition;
	[SerializeField] UILabel nameLabel;
	[SerializeField] UILabel skillLabel;
	[SerializeField] UILabel durationLabel;
	[SerializeField] UILabel descriptionLabel;
	[SerializeField] UISprite maleIconSprite;
	[SerializeField] UISprite femaleIconSprite;

	/// <summary>
	/// Added in the parent's local space after the target's world position is converted, so it
	/// shifts the popup relative to the target.
	/// </summary>
	public Vector3 offset;
	MstCostume mstCostume;
	Transform target;

	public void Initialize(MstCostume mstCostume, Transform target, ShowType shopType)
	{
		this.mstCostume = mstCostume;
		this.target = target;

		// May be null when the costume has no recipe; UpdateLabel and CreateIngredientItems both
		// handle that case.
		var recipe = MstItemRecipe.FindByMstCostumeID(mstCostume.id);
		UpdateLabel(recipe);

		// Only one of the two lower sections is filled here: Ingredient leaves the description
		// label untouched, and Description leaves the grid as it was.
		switch (shopType)
		{
			case ShowType.Ingredient:
				CreateIngredientItems(recipe);
				break;
			case ShowType.Description:
				SetDescriptionLabel();
				break;
		}

		SetGenderIcon();
	}

	public void ChangePivot(Pivot pivot)
	{
		switch (pivot)
		{
			case Pivot.Left:
				mainPanel.transform.localPosition = leftPosition.localPosition;
				break;
			case Pivot.Right:
				mainPanel.transform.localPosition = rightPosition.localPosition;
				break;
		}
	}

	void UpdateLabel(MstItemRecipe recipe)
	{
		nameLabel.text = mstCostume.name;

		if (recipe == null)
		{
			skillLabel.text = "-";
			durationLabel.text = "-";
			return;
		}

		var skillText = string.Empty;
		// Level zero means no skill is needed, so the localized "none" text replaces the tailoring
		// skill name and level.
		if (recipe.RequiredSkillLevel == 0)
		{
			skillText = Localization.Get("SkillName.None");
		}
		else
		{
			skillText = Skill.GetName(Skill.Type.Tailoring);
			skillText += string.Empty + Skill.GetSkillLevelText(recipe.RequiredSkillLevel);
		}
		skillLabel.text = skillText;

		// 作成可能か否かで色を変える
		if (recipe.isSkillOk(SingletonBehaviour<AvatarManager>.Instance.Workers))
		{
			skillLabel.color = Color.black;
		}
		else
		{
			skillLabel.color = Color.red;
		}

		// The recipe's completion time is cast to int, dropping any fraction (90.7 becomes 90),
		// before it is formatted as game time.
		int completeSeconds = (int)recipe.CompleteSeconds(null);
		durationLabel.text = GameTimeHelper.GetTimeText(completeSeconds);
	}

	void SetGenderIcon()
	{
		// Any gender other than Male shows the female icon, so exactly one of the two icons is
		// active.
		bool isMale = (mstCostume.gender == AvatarModel.Gender.Male);
		maleIconSprite.gameObject.SetActive(isMale);
		femaleIconSprite.gameObject.SetActive(!isMale);
	}

	void SetDescriptionLabel()
	{
		descriptionLabel.enabled = true;

		// The costume's pattern item supplies the description when it exists. Otherwise default
		// costumes get a localized prefix before the name, and all other costumes show just the
		// name.
		MstItem setItem = MstItem.FindByID(mstCostume.costumePatternId);
		if (setItem != null)
		{
			descriptionLabel.text = setItem.description;
		}
		else if (mstCostume.IsDefaultCostume)
		{
			descriptionLabel.text = Localization.Get("DefaultCostume.Description") + mstCostume.name;
		}
		else
		{
			descriptionLabel.text = mstCostume.name;
		}
	}

	void CreateIngredientItems(MstItemRecipe recipe)
	{
		// Existing rows are removed first so repeated calls do not stack items. With a null recipe
		// the grid ends up empty but is still repositioned.
		Util.DeleteAllChildren(grid.transform);

		// 必要素材
		if (recipe != null)
		foreach (var material in recipe.ingredients)
		{
			var launchObject = Util.InstantiateTo(grid.gameObject, ingredientItemPrefab);
			var comp = launchObject.GetComponent<IngredientItem>();
			var item = GameController.Instance.Items.FindByMstID(material.mstItemId);
			comp.Initialize(item, material.amount);
		}
		grid.Reposition();
	}

	void ApplyPosition()
	{
		if (target == null)
		{
			return;
		}

		// Converts the target's world position into the parent's local space so the result can be
		// assigned to localPosition directly.
		var pos = transform.parent.InverseTransformPoint(target.position);
		pos += offset;
		this.transform.localPosition = pos;
	}

	void Update()
	{
		ApplyPosition();
	}
}
