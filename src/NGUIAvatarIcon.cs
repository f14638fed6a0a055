/*
 * NGUI content that hides itself once it has no cached renderers and keeps its render queue above
 * the linked avatar's when one is set.
 */
using UnityEngine;


public class NGUIAvatarIcon : NGUIContentBase
{
    [SerializeField]
    NGUIAvatarControl nguiAvatar;

    public void SetNGUIAvatar(NGUIAvatarControl nguiAvatar)
    {
        this.nguiAvatar = nguiAvatar;
    }

    void Update()
    {
        if(cachedRenderers.Count <= 0)
            gameObject.SetActive(false);
    }

    protected override int AdjustRenderQueue(int before)
    {
        return nguiAvatar == null ? before : Mathf.Max(nguiAvatar.RenderQueue + 1, before);
    }
}
