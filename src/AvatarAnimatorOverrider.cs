/*
 * Gives the base overrider three serialized working clips. Each clip is keyed by the suffix that
 * Generate looks for after an @ in the controller's original clip names.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public class AvatarAnimatorOverrider : DynamicAnimatorOverrider
{
    public AnimationClip working00;
    public AnimationClip working01;
    public AnimationClip working02;
    
    private Dictionary<string, AnimationClip> clips = null;
    
	/// <summary>
	/// アニメーション名@キー変換用ディクショナリを作成する
	/// </summary>
	private void CreateDictionary()
	{
		clips = new Dictionary<string, AnimationClip>(){
			{"working00", working00},
			{"working01", working01},
			{"working02", working02},
		};
	}
	
	public override Dictionary<string, AnimationClip> Clips
	{
		get
		{
	        // The dictionary is built on first read. After Dispose sets Clips to null, the next
	        // read rebuilds it from the current field values.
	        if(clips == null)
	        {
	            CreateDictionary();
	        }
	        
	        return clips;
		}
		set
		{
			clips = value;
		}
	}
}
