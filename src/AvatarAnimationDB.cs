/*
 * Looks up AvatarAnimation assets in a stored array by asset name.
 */
using UnityEngine;
using System;

public class AvatarAnimationDB : ScriptableObject
{
	public AvatarAnimation[] animations;

	public AvatarAnimation Find( string name )
	{
		AvatarAnimation anim = Array.Find( animations, c => c.name == name );
		// A missing name is only logged, and the caller receives null.
		if ( anim == null )
		{
			Debug.Log( "Not found AvatarAnimation - " + name );
		}
		return anim;
	}
}
