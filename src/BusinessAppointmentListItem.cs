/*
 * A tappable list entry that shows an avatar icon, an optional ob marker, a selection cursor and
 * an appointment marker. Initialize must run first. It stores the avatar, acquires an NGUI avatar
 * under nguiAvatarPos, sets its animation and records isOb. OnTap shows this item's cursor and
 * then passes the item to onTap.
 */
using UnityEngine;

public class BusinessAppointmentListItem : MonoBehaviour {

	[SerializeField] private UISprite selectCursor;
	[SerializeField] private SpriteRenderer obIcon;
	[SerializeField] private GameObject appointmentObj;
	[SerializeField] private NGUIAvatarIcon nguiAvatarIcon;
	[SerializeField] private GameObject nguiAvatarPos;


	public System.Action<BusinessAppointmentListItem> onTap;


	private bool isOb;
	private int reasonablePersent;

	public bool IsOb { get { return isOb; } }
	public int ReasonablePersent { get { return reasonablePersent; } set { reasonablePersent = value; } }
	public AvatarModel Avatar { get; set; }


	public void Initialize (AvatarModel avatar, AnimationStatus animStatus, bool isOb = false)
	{
		Avatar = avatar;

		// ngui avatar
		var nguiAvatar = SingletonBehaviour<AvatarManager>.Instance.AcquireNGUIAvatar (avatar, nguiAvatarPos, 0, false, false);
		// Places the acquired avatar exactly at the nguiAvatarPos anchor.
		nguiAvatar.transform.localPosition = Vector3.zero;
		nguiAvatarIcon.SetNGUIAvatar (nguiAvatar);
		nguiAvatar.AnimationChange (animStatus, null);

		// ob
		obIcon.gameObject.SetActive (isOb);
		this.isOb = isOb;
	}

	public void SetActiveCursor (bool isActive)
	{
		selectCursor.gameObject.SetActive (isActive);
	}

	public void SetActiveAppointmentObj (bool isActive)
	{
		appointmentObj.SetActive (isActive);
	}
		
	public void OnTap ()
	{
		// The cursor is shown before onTap runs, so a handler can still change cursors afterwards.
		SetActiveCursor (true);

		if (onTap != null) {
			onTap (this);
		}
	}
}
