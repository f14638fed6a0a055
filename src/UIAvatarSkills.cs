/*
 * Shows an avatar's skill levels next to its family's. ReceiveSettings stores the family list and
 * the selected avatar. SetView then titles the personal and family columns, switches the legend
 * stars between own and other variants, and rebuilds the grid with one row per skill type from 1
 * to 7.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIAvatarSkills : MonoBehaviour
{
	#region エディタ設定
	[SerializeField]
	private UILabel personalTitleLabel;	//UIAvatarSkills.My

	[SerializeField]
	private UILabel familyTitleLabel;	//UIAvatarSkills.MyFamily

	[SerializeField]
	private GameObject familyStar;	//UIAvatarSkills.MyFamily

	[SerializeField]
	private GameObject familyOtherStar;

	[SerializeField]
	private GameObject personalStar;

	[SerializeField]
	private GameObject personalOtherStar;

	[SerializeField]
	private Prefab skillItemPrefab;
	
	[SerializeField]
	private UIGrid skillGrid;
	#endregion
	#region メンバー変数
	private AvatarModel avatarModel;
	private List<AvatarModel> familyModels = new List<AvatarModel>();
	#endregion
	#region Initialize
	public void ReceiveSettings(List<AvatarModel> family, AvatarModel selectAvatar)
	{
		// Only stores the data; nothing is drawn until SetView runs.
		familyModels = family;
		avatarModel = selectAvatar;
	}
	#endregion
	#region エディタ設定からItemタップ時に挙げられるイベント用関数
	/// <summary>
	/// NGUIにて設定→ UIAvatarAbilities.cs
	/// </summary>
	/// <param name="otherFamily">Other family. 公開しているか否か</param>
	/// <param name="other">If set to <c>true</c> other 自分が公開しているか否か</param>
	public void SetView(bool otherFamily, bool other)
	{
		personalTitleLabel.text = other ? Localization.Get("UIAvatarSkills.Other"): Localization.Get("UIAvatarSkills.My");
		familyTitleLabel.text = otherFamily ? Localization.Get("UIAvatarSkills.OtherFamily") : Localization.Get("UIAvatarSkills.MyFamily");
		familyStar.SetActive(!otherFamily);
		familyOtherStar.SetActive(otherFamily);
		personalStar.SetActive(!other);
		personalOtherStar.SetActive(other);
		SetSkillStars(otherFamily, other);
	}
	#endregion
	#region 星をGridに生成
	private void SetSkillStars(bool otherFamily, bool other)
	{
		Util.DeleteAllChildren(this.skillGrid.transform);

		// Family levels are read by skill type index, the same index used for the personal levels.
		var fam = new FamilySkillCalculator(familyModels);

		// Slot 0 is padding so that personal[i] matches (Skill.Type)i for i from 1 to 7.
		var personal = new int[8] {
			0,
			avatarModel.skill.FarmingLevel,
			avatarModel.skill.FishingLevel,
			avatarModel.skill.HuntingLevel,
			avatarModel.skill.MiningLevel,
			avatarModel.skill.SmithingLevel,
			avatarModel.skill.CookingLevel,
			avatarModel.skill.TailoringLevel
		};

		for (int i = 1; i <= 7; i++)
		{
			var item = Util.InstantiateTo(this.skillGrid.gameObject, this.skillItemPrefab);
			// Prefixes the zero-padded index, for example 3 becomes "0003_", so that name order
			// matches skill order.
			item.name = i.ToString("D4") + "_" + item.name;
			var itemComp = item.GetComponent<UIAvatarSkillItem>();
			var type = (Skill.Type)i;
			itemComp.ReceiveSettings(type, fam[i], otherFamily, personal[i], other);
		}

		// Asks the grid to lay out the new rows on its next update.
		this.skillGrid.repositionNow = true;
	}
	#endregion
	#region 見えなくする
	/// <summary>
	/// Hides only the personal title and legend stars; the grid rows are left as they are.
	/// </summary>
	public void HideAvatarDescription()
	{
		this.personalTitleLabel.gameObject.SetActive(false);
		this.personalStar.SetActive(false);
		this.personalOtherStar.SetActive(false);
	}

	public void HideFamilyDescription()
	{
		this.familyTitleLabel.gameObject.SetActive(false);
		this.familyStar.SetActive(false);
		this.familyOtherStar.SetActive(false);
	}
	#endregion
}
