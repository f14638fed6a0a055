/*
 * Tooltip over a facility slot that is producing an item. It shows the item's name and image, the
 * working avatar with its available workload, and an embedded RemainingTime widget driven by the
 * slot's counter, whose crystal use is passed on to onDiamondUsed. The RemainingTime property
 * gives the owner access to that widget. When the base tooltip disappears, onDisappeared is
 * raised.
 */
using System;
using UnityEngine;

public class UtilizingView : ToolTipUI {

	// -------------------- Field --------------------
	const int avatarDepth = 250;
	[SerializeField] GameObject avatarContentsObj;
	[SerializeField] UI2DSprite icon;
	[SerializeField] UILabel physicalStrengthLabel;
	[SerializeField] UILabel productNameLabel;
	[SerializeField] GameObject nguiAvatar;
	[SerializeField] GameObject remainingTimePosition;
	MstItem mstItem;
	AvatarModel avatar;
	RemainingTime remainingTime;
	public RemainingTime RemainingTime {
		get {
			return remainingTime;
		}
	}
	public Action onDisappeared;


	// -------------------- Initializer --------------------
	public void Initialize (AvatarModel avatar, FacilitySlot slot, Action<int, Action<int, Vector3>> onDiamondUsed = null) {
		base.Initialize (slot.transform, new Vector3 (0f, -40f, 0f));

		this.mstItem = slot.ProducingItem;
		this.avatar = avatar;

		remainingTime = UIManager.Instance.GenerateUI<RemainingTime> ("RemainingTime");
		Util.Reparent (remainingTimePosition, remainingTime.gameObject);
		remainingTime.Initialize (slot.Counter);
		remainingTime.OnCrystalUsed = onDiamondUsed;

		AssetManager.Instance.Get<Sprite> (mstItem.imagePath, (Sprite s) => {
			icon.sprite2D = s;
		});
		if (avatar != null) {
			// A butler is drawn from the dummy butler model and moved under nguiAvatar at its
			// origin; other avatars are drawn directly into nguiAvatar at avatarDepth.
			if (avatar.IsButler) {
				var butlerUIAvatar = AvatarManager.Instance.AcquireNGUIAvatar (AvatarModel.Dummy.Butler, avatarContentsObj, 0, false);
				butlerUIAvatar.gameObject.transform.parent = nguiAvatar.transform;
				butlerUIAvatar.transform.localPosition = Vector3.zero;
			}
			else {
				AvatarManager.Instance.AcquireNGUIAvatar (avatar, nguiAvatar, avatarDepth, false, false);
			}
		}

		OnDisappeared = () => {
			Disappeared ();
		};
		CalcBounds ();
		UpdateView ();
	}


	// -------------------- Helper --------------------
	void UpdateView () {
		productNameLabel.text = mstItem.name;
		int point = 0;
		if (avatar != null) {
			point = avatar.AvailableWorkload ();
			physicalStrengthLabel.text = point.ToString ();
		}
		else {
			// With no avatar, the whole avatar section is hidden and the workload label is left as
			// it was.
			avatarContentsObj.SetActive (false);
		}
	}
	void Disappeared () {
		if (onDisappeared != null) {
			onDisappeared ();
		}
	}
}
