/*
 * Shows one balloon help request: the player's icon, name and level, the cargo item and amount,
 * whether the cargo is packed, and who packed it. Its button opens a BalloonWindow for that
 * player. Changes reported by that window are written into this row's model and copied to matching
 * entries in the parent view's list, after which the whole list is redrawn.
 */
using UnityEngine;

public class BalloonHelpListItem : MonoBehaviour
{
	[SerializeField]
	private AvatarIconView iconView;

	[SerializeField]
	private UILabel userNameLabel;

	[SerializeField]
	private UILabel levelLabel;

	[SerializeField]
	private UILabel itemAmountLabel;

	[SerializeField]
	private UI2DSprite itemIcon;

	[SerializeField]
	private GameObject openBox;

	[SerializeField]
	private GameObject closeBox;

	[SerializeField]
	private UISprite possibleIcon;

	[SerializeField]
	private GameObject sellingUserName;

	[SerializeField]
	private UILabel sellingUserNameLabel;

	[SerializeField]
	private GameObject itemBox;

	private BalloonHelpView rootView;

	private BalloonHelpModel model;

	private BalloonWindow window;

	public void Initialize(BalloonHelpModel model, BalloonHelpView view)
	{
		rootView = view;
		this.model = model;
		UpdateView();
	}

	/// <summary>
	/// Packed cargo shows the closed box and hides the item. The packer's name appears only when
	/// the cargo was packed by someone other than the current user.
	/// </summary>
	private void UpdateView()
	{
		iconView.Model = model.player.thumbnail;
		userNameLabel.text = model.player.Nickname;
		levelLabel.text = model.player.status.level.ToString();
		BalloonCargoModel cargo = model.cargo;
		itemAmountLabel.text = cargo.amount.ToString();
		SingletonBehaviour<AssetManager>.Instance.Get<Sprite>(cargo.MstItem.imagePath, delegate(Sprite s)
		{
			itemIcon.sprite2D = s;
		});
		openBox.SetActive(!cargo.IsPacked);
		closeBox.SetActive(cargo.IsPacked);
		itemBox.SetActive(!cargo.IsPacked);
		SetPossibleIcon(cargo);
		if (cargo.IsPacked && cargo.packedUserId != SingletonBehaviour<GameController>.Instance.User.id)
		{
			sellingUserName.SetActive(true);
			sellingUserNameLabel.text = cargo.PackedUserName;
		}
		else
		{
			sellingUserName.SetActive(false);
		}
	}

	/// <summary>
	/// If the event has ended, a dialog appears and the whole balloon UI closes once it disappears.
	/// Otherwise a window opens only when none is held.
	/// </summary>
	public void OnShowNeighborCargoListButton()
	{
		if (!EvtBalloon.Current.IsActive)
		{
			string message = Localization.Get("Balloon.EventEnd");
			ConfirmDialog confirmDialog = ConfirmDialog.Generate(message, Localization.Get("BalloonView.Popup.OK"));
			confirmDialog.OnDisappeared = delegate
			{
				rootView.navigation.BaseUI.Close();
			};
		}
		else if (window == null)
		{
			window = SingletonBehaviour<UIManager>.Instance.PresentUI<BalloonWindow>("BalloonWindow");
			window.Initialize(model.player, delegate(BalloonCargoModel cargoModel)
			{
				// Runs for each cargo packed in the window. It replaces the row's cargo when the
				// ids match, and lowers a known packable count by one unless every cargo is
				// already packable.
				if (model.cargo.id == cargoModel.id)
				{
					model.cargo = cargoModel;
				}
				if (!model.IsPackableAll)
				{
					if (model.packableCount.HasValue)
					{
						model.packableCount--;
					}
				}
				UpdateView();
			});
			window.OnDisappeared = delegate
			{
				// Takes the final state from the window and copies it into every parent entry with
				// the same help id and player id. Redrawing the parent then hides any entry that
				// has become IsPackableAll.
				model.packableCount = window.CurrentCargoPackable;
				BalloonCargoModel balloonCargoModel = window.GetCurrentIconCargoModel(model.cargo);
				if (balloonCargoModel != null)
				{
					model.cargo = balloonCargoModel;
				}
				UpdateView();
				foreach (BalloonHelpModel helpModel in rootView.HelpModelList)
				{
					if (helpModel.id == model.id && helpModel.player.id == model.player.id)
					{
						helpModel.Copy(model);
					}
				}
				rootView.UpdateView();
				Debug.Log("model.packableCount = " + model.packableCount);
				if (!EvtBalloon.Current.IsActive)
				{
					rootView.navigation.BaseUI.Close();
				}
			};
		}
	}

	/// <summary>
	/// The icon shows only for unpacked cargo when the user holds at least the requested amount of
	/// the item.
	/// </summary>
	private void SetPossibleIcon(BalloonCargoModel cargo)
	{
		if (cargo.IsPacked)
		{
			possibleIcon.enabled = false;
		}
		else
		{
			ItemModel itemModel = SingletonBehaviour<GameController>.Instance.Items.FindByMstID(cargo.MstItem.id);
			bool flag = itemModel.IsEnough(cargo.amount);
			possibleIcon.enabled = flag;
		}
	}
}
