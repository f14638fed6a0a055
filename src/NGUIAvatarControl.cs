using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An avatar drawn inside NGUI windows. It shows the front view with the same parts and
/// animations as the field avatar, and draws in the NGUI order of the panel it sits in.
/// </summary>
public class NGUIAvatarControl : NGUIContentBase
{
	/// <summary>
	/// Animation shown for one avatar of a cut-in: the avatar with assignNumber (0 for the first,
	/// 1 for the second) in a cut-in of the given type plays status, with the named avatar
	/// animation when one is given.
	/// </summary>
	[Serializable]
	public class CutinAnimation
	{
		public CutinType type;
		public int assignNumber;
		public AnimationStatus status;
		public string animationName;
	}

	[SerializeField]
	private AvatarAnimationControl frontAnim;

	[SerializeField]
	private List<CutinAnimation> cutinAnimations = new List<CutinAnimation>();

	private AvatarModel modelData;

	private AvatarAtlas atlas;

	private AvatarPartsRenderer partsRenderer;

	public AvatarAtlas Atlas
	{
		get { return atlas; }
	}

	/// <summary>
	/// The render queue the avatar's sprites were last given.
	/// </summary>
	public int RenderQueue
	{
		get { return renderQueue; }
	}

	/// <summary>
	/// Ready once the avatar has a model and its atlas is packed.
	/// </summary>
	public bool IsReady
	{
		get { return modelData != null && atlas != null && atlas.IsReady; }
	}

	/// <summary>
	/// Runs the callback now when the avatar is ready; otherwise the atlas runs it once packed.
	/// </summary>
	public Action onReady
	{
		set
		{
			Action callback = value;
			if (callback == null)
			{
				return;
			}
			if (IsReady)
			{
				callback();
			}
			else if (atlas != null)
			{
				atlas.PackedCallback = callback;
			}
		}
	}

	public void Initialize(AvatarModel model, AvatarAtlas atlas)
	{
		modelData = model;
		this.atlas = atlas;
		// Paired with Release in OnDestroy.
		atlas.Retain();

		partsRenderer = GetComponent<AvatarPartsRenderer>();
		partsRenderer.Initialize(atlas);
		partsRenderer.SetAgeScale(model.Age);
		partsRenderer.ChangeAnimationSprite(true);
		onReady = SetSprites;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (atlas != null)
		{
			atlas.RemovePackedCallback(SetSprites);
			atlas.Release();
		}
	}

	private void SetSprites()
	{
		if (partsRenderer != null)
		{
			partsRenderer.SetAvatarSprites();
		}
	}

	/// <summary>
	/// Plays status. With an animation name the avatar animation of that name replaces the clips
	/// (e.g. "GoSchool" walks with a school bag); without one the avatar's own clips are used.
	/// </summary>
	public void AnimationChange(AnimationStatus status, string animationName = null)
	{
		if (frontAnim == null)
		{
			return;
		}

		AvatarAnimation avatarAnimation = null;
		if (!string.IsNullOrEmpty(animationName))
		{
			avatarAnimation = SingletonBehaviour<AvatarManager>.Instance.FindAvatarAnimation(animationName);
		}

		if (avatarAnimation != null)
		{
			frontAnim.ChangeAnimatorController(avatarAnimation.front);
		}
		else
		{
			frontAnim.ResetAnimator();
		}
		frontAnim.ChangeAnimation(status);
	}

	/// <summary>
	/// Shows what the avatar is doing on the field: the same animation status, with the same
	/// overriding clips. An avatar that is not on the field stands idle.
	/// </summary>
	public void AnimationSync(AvatarModel avatar)
	{
		if (frontAnim == null)
		{
			return;
		}

		AvatarControl control = null;
		if (avatar != null && avatar.id != null && SingletonBehaviour<AvatarManager>.Exist)
		{
			control = SingletonBehaviour<AvatarManager>.Instance.FindControlByID(avatar.id.Value);
		}

		if (control == null || control.ActState == null)
		{
			AnimationChange(AnimationStatus.Idle);
			return;
		}

		RuntimeAnimatorController controller = control.CurrentAnimatorController;
		if (controller is AnimatorOverrideController)
		{
			frontAnim.ChangeAnimatorController(controller);
		}
		else
		{
			frontAnim.ResetAnimator();
		}
		frontAnim.ChangeAnimation(control.ActState.AnimStatus);
	}

	/// <summary>
	/// Plays the animation set for this avatar's place in a cut-in. A cut-in with no entry keeps
	/// the current animation.
	/// </summary>
	public void SwitchedToCutinAnimation(CutinType type, int assignNumber)
	{
		CutinAnimation cutin = cutinAnimations.Find(c => c.type == type && c.assignNumber == assignNumber);
		if (cutin == null)
		{
			return;
		}
		AnimationChange(cutin.status, cutin.animationName);
	}
}
