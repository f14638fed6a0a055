/*
 * Builds one reward row from an EvtBalloonReward and lets the player receive it. The receive reply
 * names a reward id, and Grant applies that reward after looking the id up again in the loaded
 * event data, so the reply decides what is granted rather than the row itself. Initialize sets
 * both flags, and only isReceive changes afterwards, in the reply. UpdateView derives every
 * visible state from the two flags and the category, so Initialize must run before the button is
 * pressed.
 */
using UnityEngine;

/// <summary>
/// One reward row of the balloon event: the reward, what it takes, and a receive button that works
/// once the reward is reached and until it is received. The reward is applied locally when the
/// server's reply arrives. Ranking rewards are handed out by the server and have no button.
/// </summary>
public class BalloonRewardItem : EvtRewardItemBase
{
	/// <summary>
	/// Matched as a substring of the item's type, so any type containing it takes the costume
	/// pattern path.
	/// </summary>
	private const string TypeCostumePattern = "CostumePattern";
	/// <summary>
	/// Panel depth given to the homing icon so that it draws at a fixed layer;
	/// BusinessRewardPointView uses the same value.
	/// </summary>
	private const int FacilityReapUIPanelDepth = 580;

	[SerializeField]
	private UILabel conditionLabel;

	[SerializeField]
	private UIButton receiveButton;

	[SerializeField]
	private GameObject receivedObj;

	[SerializeField]
	private GameObject completeObj;

	private EvtBalloonReward reward;

	private bool isComplete;

	private bool isReceive;

	/// <summary>
	/// Only ranking rewards lack a button; shipping and point rewards are received from this row.
	/// </summary>
	private bool IsReceivable
	{
		get
		{
			return reward.category != EvtBalloonReward.Category.Ranking;
		}
	}

	/// <summary>
	/// The first reward field set is shown, in the order decoration, item, money, crystal.
	/// </summary>
	public void Initialize(EvtBalloonReward reward, bool isReceive, bool isComplete)
	{
		this.reward = reward;
		this.isReceive = isReceive;
		this.isComplete = isComplete;
		if (reward.mstDecorationFacilityId.HasValue)
		{
			SetDecorationIcon(reward.mstDecorationFacilityId.Value, reward.amount.GetValueOrDefault());
		}
		else if (reward.mstItemId.HasValue)
		{
			SetItemIcon(reward.mstItemId.Value, reward.amount.GetValueOrDefault());
		}
		else if (reward.money.HasValue)
		{
			SetMoneyIcon(reward.money.Value);
		}
		else if (reward.crystal.HasValue)
		{
			SetCrystalIcon(reward.crystal.Value);
		}
		// Shipping and point rewards show their threshold, and a missing threshold shows as 0.
		// Every other category, ranking included, shows a rank range built from rankingUpper and
		// rankingLower.
		switch (reward.category)
		{
		case EvtBalloonReward.Category.Shipping:
			conditionLabel.text = reward.shippingCount.GetValueOrDefault().ToString();
			break;
		case EvtBalloonReward.Category.Point:
			conditionLabel.text = reward.point.GetValueOrDefault().ToString();
			break;
		default:
			conditionLabel.text = BusinessRewardSendItem.RankRangeText(reward.rankingUpper, reward.rankingLower);
			break;
		}
		UpdateView();
	}

	private void UpdateView()
	{
		completeObj.SetActive(isComplete);
		receivedObj.SetActive(isReceive);
		// Example: a reward that is reached but not received shows an enabled button, and one not
		// yet reached shows a disabled button. Once received, the button is hidden and the
		// received mark shows; for a ranking reward the button never shows.
		receiveButton.gameObject.SetActive(IsReceivable && !isReceive);
		receiveButton.isEnabled = isComplete && !isReceive;
	}

	/// <summary>
	/// Only the first reward field set is granted, as it is shown.
	/// </summary>
	public void OnReceiveButton()
	{
		// Ignores taps on a reward that is not reached or is already received. The button is also
		// disabled on the next line, so a second tap cannot send another request before the reply.
		if (!isComplete || isReceive)
		{
			return;
		}
		receiveButton.isEnabled = false;
		// The UI stays locked while the request is pending; unlocking is the first step of the
		// reply callback.
		SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Normal);
		BalloonRewardModel.Receive(reward.id, (BalloonRewardModel model) =>
		{
			SingletonBehaviour<UIManager>.Instance.Unlock();
			// If the named reward is absent from the loaded event, nothing is applied locally, but
			// the row is still marked received below.
			EvtBalloonReward get = Evt.Instance.evtBalloon.evtBalloonRewards.Find(r => r.id == model.evtBalloonRewardId);
			if (get != null)
			{
				Grant(get, model);
			}
			// The row may have been destroyed while the request was pending, and Unity's
			// overloaded comparison then gives false. Only the view update is skipped; Grant has
			// already run by this point.
			if (this != null)
			{
				isReceive = true;
				UpdateView();
			}
		});
	}

	/// <summary>
	/// Applies the reward to local state and launches its homing icon from the origin. The branch
	/// order matches Initialize, so a reward with several fields set grants only the first of them.
	/// </summary>
	private static void Grant(EvtBalloonReward get, BalloonRewardModel model)
	{
		Vector3 pos = Vector3.zero;
		HomingIcon icon = null;
		if (get.mstDecorationFacilityId.HasValue)
		{
			// Decoration facilities come from the reply's list, not from the amount field. A null
			// list adds none, but the icon, the shop record and the menu update still happen.
			if (model.decorationFacilities != null)
			{
				foreach (FacilityModel decoration in model.decorationFacilities)
				{
					SingletonBehaviour<FacilityManager>.Instance.AddPresentDecoration(decoration);
				}
			}
			MstShop mstShop = MstShop.FindByFacilityID(get.mstDecorationFacilityId.Value);
			icon = SingletonBehaviour<IconLauncher>.Instance.CreateHomingDecorationIcon(pos, mstShop.imagePath, get.amount.GetValueOrDefault());
			ShopStorage.Record(mstShop);
			IngameController.Instance.IngameUIRoot.Shop.UpdateMenuItem();
		}
		else if (get.mstItemId.HasValue)
		{
			MstItem mstItem = MstItem.FindByID(get.mstItemId.Value);
			if (mstItem.type.IndexOf(TypeCostumePattern) > -1)
			{
				icon = IngameController.Instance.ObtainCostumePatternWithHomingIcon(mstItem, get.amount.GetValueOrDefault(), pos);
			}
			else
			{
				icon = IngameController.Instance.ObtainItemWithHomingIcon(mstItem, get.amount.GetValueOrDefault(), pos);
			}
		}
		else if (get.money.HasValue)
		{
			// Money and crystal are added on the client from the reward's own values, not taken
			// from the reply.
			SingletonBehaviour<GameController>.Instance.User.Money += get.money.Value;
			icon = SingletonBehaviour<IconLauncher>.Instance.CreateHomingMoneyIcon(pos, get.money.Value);
		}
		else if (get.crystal.HasValue)
		{
			SingletonBehaviour<GameController>.Instance.User.Crystal += get.crystal.Value;
			icon = SingletonBehaviour<IconLauncher>.Instance.CreateHomingCrystalIcon(pos, get.crystal.Value);
		}
		// When no reward field is set, icon stays null and no effect is shown.
		if (icon != null)
		{
			icon.FacilityPanel.depth = FacilityReapUIPanelDepth;
			// Instantiates the shared UIEffFollow prefab as a child of the icon.
			Util.InstantiateTo(icon.gameObject, SingletonBehaviour<SharedPrefab>.Instance.Find("UIEffFollow"));
		}
	}
}
