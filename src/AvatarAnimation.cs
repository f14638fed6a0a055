/*
 * Asset pairing two animator override controllers, one front-facing and one back-facing.
 */
using UnityEngine;

public class AvatarAnimation : ScriptableObject
{
	public AnimatorOverrideController front;
	public AnimatorOverrideController back;
}
