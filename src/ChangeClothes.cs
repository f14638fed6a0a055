using UnityEngine;

/// <summary>
/// 着せ替えシーンのルート
/// The ChangeClothes scene dresses the avatar chosen in the avatar detail
/// (AvatarManager.ChangeClothesAvatarId). Initialize puts the avatar on the stage; the scene is
/// ready once its atlas is built.
/// </summary>
public class ChangeClothes : SingletonBehaviour<ChangeClothes>
{
	[SerializeField]
	private GameObject avatarPos;

	private AvatarModel avatarModel;

	private NGUIAvatarControl avatarControl;

	public void Initialize()
	{
		int avatarId = SingletonBehaviour<AvatarManager>.Instance.ChangeClothesAvatarId;
		avatarModel = SingletonBehaviour<GameController>.Instance.Avatars.FindByID(avatarId);
		avatarControl = SingletonBehaviour<AvatarManager>.Instance.AcquireNGUIAvatar(avatarModel, avatarPos);
	}

	public bool IsInitializeEnd()
	{
		return avatarControl.IsReady;
	}
}
