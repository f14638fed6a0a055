/*
 * Builds an AnimatorOverrideController on top of an existing controller and swaps in the
 * replacement clips from the subclass's Clips dictionary. Override installs the result on an
 * Animator in place of its current controller. Dispose only drops the dictionary reference.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public abstract class DynamicAnimatorOverrider : IDisposable
{
    public virtual Dictionary<string, AnimationClip> Clips { get; set; }
    
    public AnimatorOverrideController Generate(RuntimeAnimatorController controller)
    {
        var animator = new AnimatorOverrideController();
        animator.runtimeAnimatorController = controller;
        
        var pairs = animator.clips;
        foreach(KeyValuePair<string, AnimationClip> key in Clips)
        {
            AnimationClip clip = key.Value;
            
            if(clip == null)
            {
                continue;
            }
            
            foreach(var pair in pairs)
            {
                // A key matches every original clip whose name contains @ plus the key; for
                // example, key working01 matches "sit@working01". A null clip is skipped, which
                // leaves the originals in place.
                if(pair.originalClip.name.Contains("@" + key.Key)) 
                {
                    pair.overrideClip = clip;
                }
            }
        }
        
        // Assigning the pairs array back is what applies the overrides to the controller.
        animator.clips = pairs;
        return animator;
    }
    
    public void Override(Animator animator)
    {
        animator.runtimeAnimatorController = Generate(animator.runtimeAnimatorController);
    }
    
    public void Dispose() {
        if(Clips == null) {
            return;
        }
        
        Clips = null;
    }
}
