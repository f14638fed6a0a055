/*
 * Detail screen that pages through the inheritable avatars. For the current one it shows name,
 * age, gender icon and list position, and rebuilds the avatar, skills and abilities widgets.
 * ReceiveSettings must be called first: it stores the avatar, the list and the proposals, and then
 * fills the screen. The left and right buttons step through the list with wraparound and rebuild
 * everything, and the inherit button passes the avatar on screen to onInherit.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 引き継ぎ詳細画面.
/// </summary>
public class InheritDetailView : BaseUI
{
	/// <summary>
	/// アバター.
	/// </summary>
	private AvatarModel avatar;

	/// <summary>
	/// ラベル：アバター名.
	/// </summary>
	[SerializeField]
	private UILabel avatarNameLabel;

	/// <summary>
	/// ラベル：年齢.
	/// </summary>
	[SerializeField]
	private UILabel ageLabel;

	/// <summary>
	/// 画像：男性.
	/// </summary>
	[SerializeField]
	private GameObject maleIcon;

	/// <summary>
	/// 画像：女性.
	/// </summary>
	[SerializeField]
	private GameObject femaleIcon;

	/// <summary>
	/// ラベル：何人目.
	/// </summary>
	[SerializeField]
	private UILabel pageLabel;

	/// <summary>
	/// ラベル：合計人数.
	/// </summary>
	[SerializeField]
	private UILabel pageSumLabel;

	/// <summary>
	/// UIAvatar.
	/// </summary>
	[SerializeField]
	private Prefab uiAvatarPrefab;
	
	/// <summary>
	/// UIAvatarの位置.
	/// </summary>
	[SerializeField]
	private GameObject uiAvatarPos;

	/// <summary>
	/// UIAvatarSkills.
	/// </summary>
	[SerializeField]
	private Prefab uiAvatarSkillsPrefab;
	
	/// <summary>
	/// UIAvatarSkillsの位置.
	/// </summary>
	[SerializeField]
	private GameObject uiAvatarSkillsPos;

	/// <summary>
	/// アビリティ.
	/// </summary>
	[SerializeField]
	private Prefab uiAvatarAbilitiesPrefab;

	/// <summary>
	/// アビリティ位置.
	/// </summary>
	[SerializeField]
	private GameObject uiAvatarAbilitiesPos;

	/// <summary>
	/// 引継ぎ可能なアバター.
	/// </summary>
	private List<AvatarModel> inheritables = new List<AvatarModel>();

	/// <summary>
	/// アバターにきた求婚.
	/// </summary>
	private List<ProposalModel> proposals = new List<ProposalModel>();

	/// <summary>
	/// 引き継ぎ先のアバター.
	/// </summary>
	public System.Action<AvatarModel> onInherit;

	/// <summary>
	/// 外から必要な値の受け取り.
	/// </summary>
	/// <param name="model">アバター.</param>
	/// <param name="inheritableModels">引き継げるアバター.</param>
	/// <param name="proposalModels">アバターにきた求婚.</param>
	public void ReceiveSettings(AvatarModel model, List<AvatarModel> inheritableModels, List<ProposalModel>proposalModels)
	{
		// model is expected to be an element of inheritableModels, since the page number and the
		// paging buttons locate it with IndexOf.
		avatar = model;
		inheritables = inheritableModels;
		proposals = proposalModels;
		SetProperties();
	}

	/// <summary>
	/// 必要な値を設定.
	/// </summary>
	private void SetProperties()
	{
		var avatarManager = SingletonBehaviour<AvatarManager>.Instance;
		var workers = avatarManager.Workers;

		//情報のセット.
		avatarNameLabel.text = avatar.name;
		ageLabel.text = avatar.Age.ToString();
		
		if (avatar.gender == AvatarModel.Gender.Male) 
		{
			maleIcon.SetActive(true);
			femaleIcon.SetActive(false);
		} 
		else
		{
			maleIcon.SetActive(false);
			femaleIcon.SetActive(true);
		}

		// Example: 3 inheritable avatars give "/ 3人", and the avatar at index 1 shows page 2. An
		// avatar missing from the list gives IndexOf -1, which shows as 0.
		pageSumLabel.text = "/ " + inheritables.Count.ToString() + "人";
		var pageNum = inheritables.IndexOf(avatar);
		pageLabel.text = (pageNum+1).ToString();

		//UIAvatar.
		Util.DeleteAllChildren(uiAvatarPos.transform);
		GameObject uiAvatarObj = Util.InstantiateTo(uiAvatarPos, uiAvatarPrefab);
		UIAvatar uiAvatar = uiAvatarObj.GetComponent<UIAvatar>();
		uiAvatar.ReceiveSetting(avatar, proposals, false, null, false);

		//ステータス.
		Util.DeleteAllChildren(uiAvatarSkillsPos.transform);
		GameObject uiAvatarSkillsObj = Util.InstantiateTo(uiAvatarSkillsPos, uiAvatarSkillsPrefab);
		var uiAvatarSkills = uiAvatarSkillsObj.GetComponent<UIAvatarSkills>();
		uiAvatarSkills.ReceiveSettings(workers, avatar);
		uiAvatarSkills.SetView(false, false);

		//アビリティ.
		Util.DeleteAllChildren(uiAvatarAbilitiesPos.transform);
		GameObject uiAvatarAbilitiesObj = Util.InstantiateTo(uiAvatarAbilitiesPos, uiAvatarAbilitiesPrefab);
		var uiAvatarAbilities = uiAvatarAbilitiesObj.GetComponent<UIAvatarAbilities>();
		uiAvatarAbilities.ReceiveSettings(avatar, true);
	}

	/// <summary>
	/// 戻るボタン.
	/// </summary>
	public void OnBackButton()
	{
		if (navigation != null) {
			navigation.Back (true);
		}
	}

	/// <summary>
	/// 前のアバター.
	/// </summary>
	public void OnLeftButton()
	{
		// With zero or one avatar there is nothing to page to.
		if (inheritables.Count <= 1) {
			return;
		}
		var pageNum = inheritables.IndexOf (avatar);
		pageNum--;

		// Wraps around: from index 0 it moves to the last avatar, so Count 3 gives index 2. An
		// avatar not in the list (-1 becomes -2) also lands on the last one.
		if (pageNum < 0) {
			pageNum = inheritables.Count-1;
		}

		avatar = inheritables [pageNum];
		SetProperties();
	}

	/// <summary>
	/// 次のアバター.
	/// </summary>
	public void OnRightButton()
	{
		if (inheritables.Count <= 1) {
			return;
		}
		var pageNum = inheritables.IndexOf (avatar);
		pageNum++;

		// Wraps past the end back to 0. An avatar not in the list (-1 becomes 0) also lands on the
		// first one.
		if (pageNum >= inheritables.Count) {
			pageNum = 0;
		}
		
		avatar = inheritables[pageNum];
		SetProperties();
	}

	/// <summary>
	/// 引き継がせるボタン.
	/// </summary>
	public void OnInheritButton()
	{
		// With no handler assigned, the button does nothing.
		if (onInherit != null) {
			onInherit(avatar);
		}
	}
}
