/*
 * Asset holding front and back avatar overriders. Dispose releases each one's clip dictionary and
 * then clears both references.
 */
using System;
using UnityEngine;

public class DynamicAvatarAnimation : ScriptableObject, IDisposable
{
    public AvatarAnimatorOverrider front;
    public AvatarAnimatorOverrider back;
    
    public void Dispose() {
        if(front != null)
        {
            front.Dispose();
        }
        if(back != null)
        {
            back.Dispose();
        }
        
        front = null;
        back = null;
    }
}
