/*
 * Shows one avatar under this object, with a loading icon until its atlas is packed. Initialize
 * applies the scale, clears all children, acquires an NGUI avatar from the manager, and sets or
 * syncs its animation. It then places the loading icon one depth above the avatar; the atlas's
 * packed callback destroys the icon.
 */
using UnityEngine;

public class UIAvatarView : MonoBehaviour
{
	private const float LoadingIconPosY = 50f;
	private const float LoadingIconScale = 0.8f;

	private AvatarModel avatar;
	private NGUIAvatarControl control;
	private bool flipAvatar;
	private bool isForceAdult;
	private AnimationStatus? animStatus;
	private GameObject loadingIcon;
	private int loadingIconDepth;

	public AvatarModel Avatar
	{
		get
		{
			return avatar;
		}
	}

	public NGUIAvatarControl Control
	{
		get
		{
			return control;
		}
	}

	/// <summary>
	/// Valid only after AvatarShow has set the control.
	/// </summary>
	public bool IsReady
	{
		get
		{
			return control.IsReady;
		}
	}

	#region エディタから設定された項目

	[SerializeField]
	protected float scale = 1f;

	[SerializeField]
	protected int depth = 250;

	#endregion

	public void Initialize(AvatarModel avatarModel, bool flip = false, AnimationStatus? anim = null, bool isForceAdult = false)
	{
		transform.localScale = new Vector3(scale, scale, scale);
		avatar = avatarModel;
		flipAvatar = flip;
		this.isForceAdult = isForceAdult;
		animStatus = anim;
		// One above the avatar depth so the icon draws over it; with the default depth of 250 it
		// is 251.
		loadingIconDepth = depth + 1;

		HideAvatar();

		// AvatarShow must come first, because ShowLoadIcon needs the control to hook the packed
		// callback.
		if (avatar != null) {
			AvatarShow();
			ShowLoadIcon();
		}
	}

	public void AvatarShow()
	{
		var avatarManager = SingletonBehaviour<AvatarManager>.Instance;
		control = avatarManager.AcquireNGUIAvatar(avatar, base.gameObject, depth, flipAvatar, isForceAdult);

		if (animStatus != null)
		{
			control.AnimationChange(animStatus.Value);
		}
		else
		{
			control.AnimationSync(avatar);
		}
	}

	public void HideAvatar()
	{
		Util.DeleteAllChildren(transform);
	}

	#region Load Icon

	private void HideLoadIcon()
	{
		if (loadingIcon != null)
		{
			Destroy(loadingIcon);
		}
	}

	private void ShowLoadIcon()
	{
		if ((null != control) && (null != gameObject))
		{
			loadingIcon = SingletonBehaviour<UIManager>.Instance.CopyLoadingIconTo(base.gameObject, loadingIconDepth).gameObject;
			loadingIcon.gameObject.transform.localPosition = new Vector3(0, LoadingIconPosY, 0);
			loadingIcon.gameObject.transform.localScale = new Vector3(LoadingIconScale, LoadingIconScale, LoadingIconScale);
			control.Atlas.PackedCallback = HideLoadIcon;
		}
	}

	/// <summary>
	/// ロードアイコンのセンター（Localtion）
	/// </summary>
	public Vector3 Center
	{
		get
		{
			// The same offset the loading icon is placed at.
			return new Vector3(0, LoadingIconPosY, 0);
		}
	}

	#endregion
}
