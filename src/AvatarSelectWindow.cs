/*
 * Lets the player pick one or more avatars from a list and reports the picks through onDecide. A
 * ReceiveSettings variant must run before the window appears: it copies the candidate list, sets
 * the pick limit and sets the two proposal flags. OnAppear reads those flags, may reload proposals
 * and start pending events, and otherwise builds the rows with GenerateItem. TapItem keeps
 * selectAvatars within the limit. OnDecideButton closes the window and sets decide, which
 * OnDisappear reads to choose whether onDecide fires.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AvatarSelectWindow : WindowUI
{
	private const int dislikeNum = 100;

	[SerializeField]
	private UILabel titleNameLabel;

	[SerializeField]
	private GameObject itemPrefab;

	[SerializeField]
	private Transform grid;

	[SerializeField]
	private UIScrollView scrollView;

	[SerializeField]
	private GameObject loadingIcon;

	[SerializeField]
	private GameObject maxAvatarRoot;

	[SerializeField]
	private UILabel maxAvatarLabel;

	/// <summary>
	/// Working copy of the candidates, so pruning and reordering never touch the caller's list.
	/// </summary>
	private List<AvatarModel> avatarModels = new List<AvatarModel>();

	protected List<AvatarSelectItem> itemList = new List<AvatarSelectItem>();

	/// <summary>
	/// Current picks; GenerateItem and TapItem keep it in step with each row's Select state.
	/// </summary>
	protected List<AvatarModel> selectAvatars = new List<AvatarModel>();

	private int selectCountMax;

	private DisplayNumType displayNumType;

	private bool checkProposal;

	private bool useProposal;

	public string decideButtonSe = "se_common_decide";

	private MstFacility facility;

	/// <summary>
	/// Set by OnDecideButton before the window finishes closing; OnDisappear fires onDecide only
	/// when it is true.
	/// </summary>
	private bool decide;

	private bool forceAdultFlg;

	private Dictionary<AvatarModel, AnimationStatus> animationDictionary;

	public Action<List<AvatarModel>> onDecide;

	private int maxAvatar;

	/// <summary>
	/// True once the pick count reaches selectCountMax; TapItem checks it before adding a pick.
	/// </summary>
	public bool IsSelectMax
	{
		get
		{
			return selectAvatars.Count >= selectCountMax;
		}
	}

	/// <summary>
	/// Checks proposals only when the player's own avatar is hesitant, and never marks rows for
	/// proposals.
	/// </summary>
	public void ReceiveSettings(string title, DisplayNumType numType, List<AvatarModel> sortedList = null, MstFacility mstFacility = null, int selectCount = 1)
	{
		facility = mstFacility;
		SettingsCommon(title, numType, sortedList, selectCount);
		ProposalCollection proposals = SingletonBehaviour<GameController>.Instance.Proposals;
		checkProposal = proposals.IsMyAvatarHesitant();
		useProposal = false;
	}

	/// <summary>
	/// Always reloads proposals and marks rows for proposals; events are checked only when IsHome
	/// is true.
	/// </summary>
	public void ReceiveSettingsProposal(string title, DisplayNumType numType, List<AvatarModel> sortedList = null, MstFacility mstFacility = null, int selectCount = 1)
	{
		facility = mstFacility;
		SettingsCommon(title, numType, sortedList, selectCount);
		checkProposal = IngameController.IsHome;
		useProposal = true;
	}

	public void ReceiveSettingsWithoutEvent(string title, DisplayNumType numType, List<AvatarModel> sortedList = null, MstFacility mstFacility = null, int selectCount = 1)
	{
		facility = mstFacility;
		SettingsCommon(title, numType, sortedList, selectCount);
		checkProposal = false;
		useProposal = false;
	}

	/// <summary>
	/// Facility is cleared, so FindBoredAvatar returns null and deciding never stops on a bored
	/// avatar.
	/// </summary>
	public void ReceiveSettingsChangeClothes(string title, DisplayNumType numType, List<AvatarModel> sortedList = null, int selectCount = 1, bool forceAdultFlg = false)
	{
		SettingsCommon(title, numType, sortedList, selectCount);
		facility = null;
		checkProposal = false;
		useProposal = false;
		this.forceAdultFlg = forceAdultFlg;
	}

	public void SetAnimationDictinary(Dictionary<AvatarModel, AnimationStatus> dictionary)
	{
		animationDictionary = dictionary;
	}

	/// <summary>
	/// Shows the headcount as maxAvatar - selectCountMax + 1, which counts one pick. For example,
	/// with maxAvatar 10 and a limit of 3 the label reads 8/10.
	/// </summary>
	public void SetMaxAvatar(int maxAvatar)
	{
		this.maxAvatar = maxAvatar;
		maxAvatarRoot.SetActive(true);
		int shownCount = maxAvatar - selectCountMax + 1;
		maxAvatarLabel.text = "… " + shownCount + "/" + maxAvatar + "人";
	}

	/// <summary>
	/// A selectCount of zero or less becomes 1, so the window always allows at least one pick. A
	/// null sortedList falls back to every worker.
	/// </summary>
	private void SettingsCommon(string title, DisplayNumType numType, List<AvatarModel> sortedList, int selectCount)
	{
		if (selectCount <= 0)
		{
			selectCount = 1;
		}
		List<AvatarModel> collection = ((sortedList != null) ? sortedList : SingletonBehaviour<AvatarManager>.Instance.Workers);
		avatarModels = new List<AvatarModel>(collection);
		titleNameLabel.text = title;
		displayNumType = numType;
		selectCountMax = selectCount;
	}

	/// <summary>
	/// Runs every avatar event check, then drops candidates that are in neither the worker nor the
	/// unworker list. Returns true only if events were queued and have now been started.
	/// </summary>
	private bool EventCheck()
	{
		SingletonBehaviour<AvatarEventChecker>.Instance.CheckAllEvent();
		AvatarCollection workers = SingletonBehaviour<AvatarManager>.Instance.Workers;
		List<AvatarModel> unworkers = SingletonBehaviour<AvatarManager>.Instance.Unworkers;
		avatarModels.RemoveAll((AvatarModel m) => !workers.Contains(m) && !unworkers.Contains(m));
		if (SingletonBehaviour<EventManager>.Instance.Empty)
		{
			return false;
		}
		SingletonBehaviour<EventManager>.Instance.StartEvent();
		return true;
	}

	/// <summary>
	/// Removes the loading icon that WillAppear copied in, then builds the rows.
	/// </summary>
	private void UpdateView()
	{
		Util.DeleteAllChildren(loadingIcon.transform);
		GenerateItem();
	}

	/// <summary>
	/// Does nothing when nothing is picked. Closing comes first; if a picked avatar is bored,
	/// decide stays false so onDecide never fires, a tired comment window opens instead, and a
	/// supplemental tutorial is queued when that window closes.
	/// </summary>
	public void OnDecideButton()
	{
		if (selectAvatars.Count > 0)
		{
			Close();
			AvatarModel avatarModel = FindBoredAvatar(selectAvatars);
			if (avatarModel != null)
			{
				decide = false;
				string avatarComment = Localization.Get("AvatarSelectWindow.Mannerism.AvatarComment");
				string windowComment = Localization.Get("AvatarSelectWindow.Mannerism.WindowComment");
				AvatarCommentWindow avatarCommentWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<AvatarCommentWindow>("AvatarCommentWindow");
				avatarCommentWindow.Initialize(avatarModel, avatarComment, windowComment, AnimationStatus.Tired);
				avatarCommentWindow.onClose = delegate
				{
					SingletonBehaviour<TutorialManager>.Instance.InsertSupplementTutorialBeforeTask(SupplementalTutorialModel.Categories.AvatarRebel);
				};
			}
			else
			{
				if (decideButtonSe != string.Empty)
				{
					SingletonBehaviour<SoundManager>.Instance.PlaySound(decideButtonSe, false);
				}
				decide = true;
			}
		}
	}

	/// <summary>
	/// Returns the first pick that can begin work, is not already working at this facility, and is
	/// bored of it. Returns null when there is no facility.
	/// </summary>
	private AvatarModel FindBoredAvatar(List<AvatarModel> avatars)
	{
		if (facility == null)
		{
			return null;
		}
		foreach (AvatarModel avatar in avatars)
		{
			if (avatar.CanBeginWork && !CheckWorking(avatar, facility) && avatar.isBored(facility))
			{
				return avatar;
			}
		}
		return null;
	}

	/// <summary>
	/// True only when the avatar has an id and can begin work, a facility is given, and the
	/// avatar's live control is placed in a facility with the same master id. Any missing piece
	/// gives false.
	/// </summary>
	private bool CheckWorking(AvatarModel model, MstFacility f)
	{
		if (model == null)
		{
			return false;
		}
		if (!model.id.HasValue)
		{
			return false;
		}
		if (!model.CanBeginWork)
		{
			return false;
		}
		if (f == null)
		{
			return false;
		}
		AvatarControl avatarControl = SingletonBehaviour<AvatarManager>.Instance.FindControlByID(model.id.Value);
		if (avatarControl == null)
		{
			return false;
		}
		if (avatarControl.Facility == null)
		{
			return false;
		}
		if (avatarControl.Facility.MstData.id != f.id)
		{
			return false;
		}
		return true;
	}

	protected override void WillAppear()
	{
		// The loading icon stays until UpdateView clears it.
		SingletonBehaviour<UIManager>.Instance.CopyLoadingIconTo(loadingIcon, 100);
	}

	protected override void OnAppear()
	{
		// The proposal reload is asynchronous, so the rows are built later in the callback.
		// AlreadyDestroyed skips that work if the window is gone by then.
		if (checkProposal || useProposal)
		{
			SingletonBehaviour<AvatarEventChecker>.Instance.ReloadProposal(delegate(ProposalCollection c)
			{
				if (!AlreadyDestroyed())
				{
					if (checkProposal)
					{
						// If events were started the window closes without building rows;
						// otherwise the list is built from the pruned candidates.
						if (EventCheck())
						{
							Close();
						}
						else
						{
							UpdateView();
						}
					}
					else
					{
						UpdateView();
					}
				}
			});
		}
		else
		{
			UpdateView();
		}
		base.OnAppear();
	}

	protected override void OnDisappear()
	{
		if (decide && onDecide != null)
		{
			onDecide(selectAvatars);
		}
		base.OnDisappear();
	}

	protected override void WillDisappear()
	{
		// Removes the indicator that GenerateItem pushes during the tutorial.
		if (SingletonBehaviour<TutorialManager>.Instance.InTutorial)
		{
			SingletonBehaviour<TutorialManager>.Instance.PopUIIndicator();
		}
		base.WillDisappear();
	}

	/// <summary>
	/// Builds one row per candidate and preselects the first row. In the tutorial the head avatar
	/// is moved to the front so that it is the preselected row and the indicator points at it.
	/// </summary>
	protected virtual void GenerateItem()
	{
		itemList.Clear();
		selectAvatars.Clear();
		if (SingletonBehaviour<TutorialManager>.Instance.InTutorial)
		{
			AvatarModel avatarModel = avatarModels.Find((AvatarModel a) => a.IsHead);
			if (avatarModel != null)
			{
				avatarModels.Remove(avatarModel);
				avatarModels.Insert(0, avatarModel);
			}
		}
		for (int i = 0; i < avatarModels.Count; i++)
		{
			AvatarModel avatarModel2 = avatarModels[i];
			GameObject gameObject = (GameObject)UnityEngine.Object.Instantiate(itemPrefab, Vector3.zero, Quaternion.identity);
			gameObject.transform.parent = grid;
			Util.Normalize(gameObject.transform);
			AvatarSelectItem component = gameObject.GetComponent<AvatarSelectItem>();
			// A row is tired when the avatar isn't working at this facility and is bored of it. An
			// entry in animationDictionary overrides that state.
			AnimationStatus? animationStatus = null;
			if (!CheckWorking(avatarModel2, facility) && avatarModel2.isBored(facility))
			{
				animationStatus = AnimationStatus.Tired;
			}
			if (animationDictionary != null && animationDictionary.ContainsKey(avatarModel2))
			{
				animationStatus = animationDictionary[avatarModel2];
			}
			// The zero-padded index prefix gives names that sort in list order; for example, index
			// 7 becomes "0007_".
			gameObject.name = i.ToString("D4") + "_" + gameObject.name;
			component.Initialize(avatarModel2, displayNumType, useProposal, animationStatus, forceAdultFlg);
			if (displayNumType == DisplayNumType.Vitality)
			{
				component.SetWorkSpeedSlider();
			}
			component.onTap = TapItem;
			if (i == 0)
			{
				component.Select(true);
				selectAvatars.Add(component.avatar);
			}
			// In the tutorial every row after the first is left unpicked and enabled.
			if (SingletonBehaviour<TutorialManager>.Instance.InTutorial && i != 0)
			{
				component.Select(false);
				selectAvatars.Remove(component.avatar);
				component.IsDisable = false;
			}
			lockButtons.Add(component.ItemButton);
			itemList.Add(component);
		}
		if (SingletonBehaviour<TutorialManager>.Instance.InTutorial && itemList.Count > 0)
		{
			SingletonBehaviour<TutorialManager>.Instance.PushUIIndicator(itemList[0].gameObject, Indicator.Direction.Down, new Vector3(0f, 25f, 0f));
		}
		grid.GetComponent<UIGrid>().Reposition();
		scrollView.ResetPosition();
	}

	/// <summary>
	/// Tapping a picked row unpicks it only when the limit is above 1, so single-pick mode always
	/// keeps one pick. Tapping an unpicked row in single-pick mode first clears every pick, then
	/// adds this one. In multi-pick mode a row is added only while under the limit; with a limit of
	/// 3 and 3 picked, a fourth tap does nothing.
	/// </summary>
	protected void TapItem(AvatarSelectItem item)
	{
		if (item.IsSelect)
		{
			if (selectAvatars.Count > 0 && selectCountMax > 1)
			{
				item.Select(false);
				selectAvatars.Remove(item.avatar);
			}
		}
		else
		{
			if (selectCountMax == 1)
			{
				foreach (AvatarSelectItem other in itemList)
				{
					other.Select(false);
					selectAvatars.Remove(other.avatar);
				}
			}
			if (!IsSelectMax)
			{
				item.Select(true);
				selectAvatars.Add(item.avatar);
			}
		}
		// The label adds the current pick count; with maxAvatar 10, a limit of 3 and 2 picks it
		// reads 9/10.
		if (maxAvatarRoot.activeSelf)
		{
			int shownCount = maxAvatar - selectCountMax + selectAvatars.Count;
			maxAvatarLabel.text = "… " + shownCount + "/" + maxAvatar + "人";
		}
	}
}
