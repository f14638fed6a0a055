using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An avatar portrait at a given scale, with the badges of its proposals. The portrait itself is the
/// UIAvatar of the same prefab.
/// </summary>
public class AvatarPanel : MonoBehaviour
{
	[SerializeField]
	protected UIAvatar uiAvatar;

	/// <summary>
	/// Valid only after Initialize, which builds the portrait.
	/// </summary>
	public bool IsReady
	{
		get
		{
			return uiAvatar.IsReady;
		}
	}

	/// <summary>
	/// A scale of 1.5 draws the avatar one and a half times its size. Without an animation the avatar
	/// follows its current state.
	/// </summary>
	public void Initialize(float avatarScale, AvatarModel model, List<ProposalModel> proposalModels = null, bool flip = false, AnimationStatus? animStatus = null)
	{
		uiAvatar.NguiAvatarPos.transform.localScale = new Vector3(avatarScale, avatarScale, 1f);
		uiAvatar.ReceiveSetting(model, proposalModels, flip, animStatus);
	}
}
