/*
 * Drives the detail panel for the selected cargo of a balloon, in one of two modes fixed by
 * Initialize: the player's own balloon or a neighbor's balloon. Initialize must run before
 * UpdateView. UpdateView picks UpdateViewOwner or UpdateViewNeighbor by isOwnBalloon, and both
 * share UpdateSellButtonView, SetItemIcon and SetCargoRewardLabel. The button handlers at the end
 * only forward taps through the public Action fields, and they invoke each one without a null
 * check.
 */
using UnityEngine;
using System;

public class BalloonViewDetail : MonoBehaviour
{
	[SerializeField] GameObject selectingDetail;
	[SerializeField] UIButton sellbutton;
	[SerializeField] InventoryItem inventoryItem;
	[SerializeField] UILabel cargoRewardPointLabel;
	[SerializeField] UILabel cargoRewardRankPointLabel;
	[SerializeField] UILabel cargoRewardExpLabel;
	[SerializeField] UILabel cargoRewardMoneyLabel;
	[SerializeField] UISprite cargoRewardPointDisableSprite;
	[SerializeField] UISprite cargoRewardRankPointDisableSprite;
	[SerializeField] UISprite cargoRewardExpDisableSprite;
	[SerializeField] UISprite cargoRewardMoneyDisableSprite;
	[SerializeField] UILabel helperLabel;
	[SerializeField] UIButton flightBalloonButton;
	[SerializeField] UILabel flightHelperLabel;
	[SerializeField] GameObject flightDetail;
	[SerializeField] UILabel flightRemainCountLabel;
	[SerializeField] GameObject helpButtons;
	[SerializeField] UILabel neighborHelpLabel;
	[SerializeField] UILabel friendHelpButtonLabel;
	[SerializeField] UILabel globalHelpButtonLabel;
	[SerializeField] UIButton changeCargoButton;

	/// <summary>
	/// Assigned by whoever creates this panel. Each one must be set before its button can be
	/// tapped, because the On... handlers below call it directly.
	/// </summary>
	public System.Action onShippingButtonTap;
	public System.Action onPackButtonTap;
	/// <summary>
	/// Receives the help type that belongs to the tapped button, FriendHelp or GlobalHelp.
	/// </summary>
	public System.Action<BalloonCargoModel.HelpType> onHelpButtonTap;
	public System.Action onChangeButtonTap;

	/// <summary>
	/// Set only by Initialize. isOwnBalloon picks the view mode and also gates the greyed reward
	/// display, and playerModel is only read on the neighbor path.
	/// </summary>
	BalloonModel balloonModel;
	bool isOwnBalloon;
	PlayerModel playerModel;
	
	public void Initialize(BalloonModel balloonModel, bool isOwnBalloon, PlayerModel player) 
	{	
		this.balloonModel = balloonModel;
		this.isOwnBalloon = isOwnBalloon;
		this.playerModel = player;
	}

	/// <summary>
	/// selectingCargo is null when no slot is selected. isAllPacked is taken from the caller as
	/// given and is not recomputed here.
	/// </summary>
	public void UpdateView(BalloonCargoModel selectingCargo, bool isAllPacked)
	{
		if (isOwnBalloon) {
			UpdateViewOwner (selectingCargo, isAllPacked);
		} else {
			UpdateViewNeighbor (selectingCargo, isAllPacked, playerModel);
		}
	}

	/// <summary>
	/// Shows the player's held amount of the cargo's item against the required amount, and greys
	/// the icon and reddens the text when the player has too few. For example, 3 held for 5
	/// required gives "3[-]/5" in red on a grey icon, while 5 held for 5 stays white.
	/// </summary>
	void SetItemIcon(BalloonCargoModel cargoModel)
	{
		
		// The lookup result is used without a null check, so the item collection must return an
		// entry for every cargo's item.
		ItemModel itemModel = SingletonBehaviour<GameController>.Instance.Items.FindByMstID(cargoModel.MstItem.id);

		inventoryItem.Initialize(itemModel);
		bool isLackAmount = itemModel.amount < cargoModel.amount;
		inventoryItem.SetColor (isLackAmount ? Color.gray : Color.white);
		inventoryItem.SetAmountLabelText (itemModel.amount + "[-]/" + cargoModel.amount, isLackAmount ? Color.red : Color.white);
	}

	#region Owner method 

	/// <summary>
	/// Sets the sell button state first, then picks one of four layouts: shipping finished, all
	/// packed, nothing selected, or a cargo selected.
	/// </summary>
	void UpdateViewOwner(BalloonCargoModel cargoModel, bool isAllPacked)
	{
		UpdateSellButtonView (cargoModel, isAllPacked);

		// Help labels read the cargo's helpType, so they are only refreshed when a cargo is
		// selected.
		if (cargoModel != null) {
			UpdateHelpButtonLabels (cargoModel);
		}

		// A finished shipment overrides every other state: the flight panel shows 0 remaining, its
		// button and hint are switched off, and the method returns before any cargo detail is
		// drawn.
		if (balloonModel.IsShippingEnd) {
			helperLabel.enabled = false;
			selectingDetail.SetActive (false);
			flightDetail.SetActive (true);
			flightRemainCountLabel.text = "0";
			flightBalloonButton.isEnabled = false;
			flightHelperLabel.enabled = false;
			return;
		}

		if (isAllPacked) {
			helperLabel.enabled = false;
			selectingDetail.SetActive (false);
			flightDetail.SetActive (true);
			// The flight button's enabled state is not changed here; it is left to
			// ShippingButtonActive.
			flightRemainCountLabel.text = balloonModel.GetRemainShipCount(true).ToString ();
		} else if (cargoModel == null) {
			helperLabel.enabled = true;
			selectingDetail.SetActive (false);
			flightDetail.SetActive (false);
		} else {
			helperLabel.enabled = false;
			selectingDetail.SetActive (true);
			flightDetail.SetActive (false);

			SetItemIcon (cargoModel);
			SetCargoRewardLabel (cargoModel);

			// Swapping the cargo is only allowed while no help request is open on it.
			changeCargoButton.isEnabled = (cargoModel.helpType == BalloonCargoModel.HelpType.NoHelp);
		}
	}
	#endregion

	#region Neighbor method 

	/// <summary>
	/// A visitor never sees the help buttons or the flight panel. The layout then depends on
	/// whether this balloon has any cargo the visitor may pack.
	/// </summary>
	void UpdateViewNeighbor(BalloonCargoModel cargoModel, bool isAllPacked, PlayerModel player)
	{
		UpdateSellButtonView (cargoModel, isAllPacked);

		helpButtons.SetActive (false);
		flightDetail.SetActive (false);

		// A cargo counts when it is unpacked, has an open help request that is either global or
		// comes from a friend, and requires a level no higher than the user's. For example, a
		// FriendHelp cargo needing level 10 counts for a friend at level 12, but not for a
		// non-friend.
		bool isPackableCargoExists = balloonModel.Cargos.Exists (
			(BalloonCargoModel m) => 
			{
				return !m.IsPacked && (m.helpType != BalloonCargoModel.HelpType.NoHelp) 
							&& (m.helpType == BalloonCargoModel.HelpType.GlobalHelp || player.IsFriend) 
							&& m.RequiredLevel <= SingletonBehaviour<GameController>.Instance.User.Level;
			});

		// With nothing packable, the sell button is hidden outright, which overrides what
		// UpdateSellButtonView just set.
		if (!isPackableCargoExists) {
			helperLabel.enabled = true;
			helperLabel.text = Localization.Get ("BalloonViewDetail.Neighbors.NotHelperText");
			sellbutton.gameObject.SetActive (false);
			selectingDetail.SetActive (false);
			neighborHelpLabel.enabled = false;
		} else if (cargoModel == null) {
			helperLabel.enabled = true;
			helperLabel.text = Localization.Get ("BalloonViewDetail.Neighbors.HelperText");
			sellbutton.gameObject.SetActive (true);
			sellbutton.isEnabled = false;
			selectingDetail.SetActive (false);
			neighborHelpLabel.enabled = false;
		} else {
			helperLabel.enabled = false;
			sellbutton.gameObject.SetActive (true);
			sellbutton.isEnabled = true;
			selectingDetail.SetActive (true);
			neighborHelpLabel.enabled = true;

			SetItemIcon (cargoModel);
			SetCargoRewardLabel (cargoModel);
		}
	}

	#endregion

	#region Common method

	/// <summary>
	/// Shows the sell button and enables it only for a selected cargo that is unpacked and has no
	/// help request. Callers may then hide or re-enable it.
	/// </summary>
	void UpdateSellButtonView(BalloonCargoModel cargoModel, bool isAllPacked)
	{
		sellbutton.gameObject.SetActive (true);

		if (cargoModel == null) {
			sellbutton.isEnabled = false;
		} else {
			bool enable = !cargoModel.IsPacked && cargoModel.helpType == BalloonCargoModel.HelpType.NoHelp;
			sellbutton.isEnabled = enable;
		}
	}

	/// <summary>
	/// The button matching the cargo's current help type shows the cancel text, and the other keeps
	/// its request text. NoHelp shows both request texts.
	/// </summary>
	void UpdateHelpButtonLabels(BalloonCargoModel cargoModel) 
	{
		BalloonCargoModel.HelpType helpType = cargoModel.helpType;

		switch (helpType) {
		case BalloonCargoModel.HelpType.NoHelp:
			friendHelpButtonLabel.text = Localization.Get("BalloonViewDetail.FriendHelpButtonLabel");
			globalHelpButtonLabel.text = Localization.Get("BalloonViewDetail.GlobalHelpButtonLabel");
			break;

		case BalloonCargoModel.HelpType.GlobalHelp:
			friendHelpButtonLabel.text = Localization.Get("BalloonViewDetail.FriendHelpButtonLabel");
			globalHelpButtonLabel.text = Localization.Get("BalloonViewDetail.HelpButtonLabel.Cancel");
			break;

		case BalloonCargoModel.HelpType.FriendHelp:
			friendHelpButtonLabel.text = Localization.Get("BalloonViewDetail.HelpButtonLabel.Cancel");
			globalHelpButtonLabel.text = Localization.Get("BalloonViewDetail.GlobalHelpButtonLabel");
			break;
		}
	}

	void SetCargoRewardLabel(BalloonCargoModel cargoModel)
	{
		// With no cargo, the labels keep whatever they showed before.
		if (cargoModel == null) {
			return;
		}

		bool isNeighborHelp = cargoModel.helpType != BalloonCargoModel.HelpType.NoHelp;

		cargoRewardPointLabel.text = cargoModel.RewardPoint.ToString ();

		// The disable sprites appear only on the player's own balloon for a cargo with a help
		// request. In that case every reward label shows the localized help-reward text instead of
		// numbers.
		cargoRewardPointDisableSprite.enabled = isNeighborHelp && isOwnBalloon;
		cargoRewardRankPointDisableSprite.enabled = isNeighborHelp && isOwnBalloon;
		cargoRewardExpDisableSprite.enabled = isNeighborHelp && isOwnBalloon;
		cargoRewardMoneyDisableSprite.enabled = isNeighborHelp && isOwnBalloon;

		if (isNeighborHelp && isOwnBalloon) {
			string str = Localization.Get ("BalloonViewDetail.HelpReward");
			cargoRewardPointLabel.text = str;
			cargoRewardRankPointLabel.text = str;
			cargoRewardExpLabel.text = str;
			cargoRewardMoneyLabel.text = str;
			return;
		} 

		// Only these three are set here, because the point label was already filled above.
		cargoRewardRankPointLabel.text = cargoModel.RewardRankPoint.ToString ();
		cargoRewardExpLabel.text = cargoModel.RewardExp.ToString ();
		cargoRewardMoneyLabel.text = cargoModel.RewardMoney.ToString ();
	}

	#endregion

	#region called by UIButton

	/// <summary>
	/// Called from outside to gate the flight button; UpdateViewOwner itself only ever turns it
	/// off.
	/// </summary>
	public void ShippingButtonActive(bool active)
	{
		flightBalloonButton.isEnabled = active;
	}

	public void OnPackButton() 
	{
		onPackButtonTap ();
	}

	/// <summary>
	/// Both help buttons share onHelpButtonTap and are told apart by the HelpType passed.
	/// </summary>
	public void OnHelpFriendButton()
	{
		BalloonCargoModel.HelpType helpType = BalloonCargoModel.HelpType.FriendHelp;
		onHelpButtonTap (helpType);
	}

	public void OnHelpGlobalButton()
	{
		BalloonCargoModel.HelpType helpType = BalloonCargoModel.HelpType.GlobalHelp;
		onHelpButtonTap (helpType);
	}

	public void OnChangeCargoButton() 
	{
		onChangeButtonTap ();
	}

	public void OnFlightBalloonButton()
	{
		onShippingButtonTap ();
	}

	#endregion
}
