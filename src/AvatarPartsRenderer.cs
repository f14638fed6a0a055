/*
 * Draws an avatar by giving atlas sprites to SpriteRenderers set up in the inspector and matched
 * by key name. Initialize stores the atlas and SetAvatarSprites fills every renderer.
 * ChangeAnimationSprite switches between the front and back object trees, and SetAgeScale sizes a
 * Child-shaped body by age.
 */
using UnityEngine;

public class AvatarPartsRenderer : MonoBehaviour
{
    public enum BodyShape
    {
        Adult,
        Child,
        Baby
    }

    [SerializeField]
    private BodyShape bodyShape;

    [SerializeField]
    private Sprite shadow;

    [System.Serializable]
    private class PartsObject
    {
        public string name;
        public SpriteRenderer renderer;

        public PartsObject(){
            name = string.Empty;
            renderer = null;
        }

        public PartsObject(string n, SpriteRenderer r)
        {
            name = n;
            renderer = r;
        }
    }

    [SerializeField]
    private PartsObject[] partsObjects;

    [SerializeField]
    private PartsObject[] shadowObjects;

    [SerializeField]
    private GameObject front;
    [SerializeField]
    private GameObject back;

    private AvatarAtlas atlas;

    public void Initialize(AvatarAtlas atlas)
    {
        this.atlas = atlas;
    }

    private void SetSprite(SpriteRenderer renderer, Sprite sprite)
    {
        // A null sprite also disables the renderer, so missing parts draw nothing.
        renderer.sprite = sprite;

        //When NONE
        renderer.enabled = (sprite != null);
    }

    private Sprite GetPartsSprite(string spname)
    {
        if (spname == AvatarPartsKeyName.frontHairF
            || spname == AvatarPartsKeyName.frontHairB 
            || spname == AvatarPartsKeyName.backHairF
            || spname == AvatarPartsKeyName.backHairB)
        {
            // Hair is hidden while the atlas has a full hood.
            if (atlas.HasHood)
                return null;
        }

        if (spname == AvatarPartsKeyName.beardF
            || spname == AvatarPartsKeyName.beardB)
        {
            // Beards are drawn only on the Adult body shape.
            if (bodyShape != BodyShape.Adult)
                return null;
        }

        return atlas.SpriteFromKey(spname);
    }

    public void SetAvatarSprites()
    {
        // Without an atlas the renderers keep their current sprites.
        if (atlas == null)
            return;

        if (atlas.Sprites == null)
            return;

        foreach (PartsObject po in partsObjects)
        {
            SetSprite(po.renderer, GetPartsSprite(po.name));
        }

        foreach (PartsObject po in shadowObjects)
        {
            // Every shadow renderer gets the same shadow sprite, whatever the atlas holds.
            SetSprite(po.renderer, shadow);
        }
    }

    public void ChangeAnimationSprite(bool isFront)
    {
        if(isFront)
            SetFront();
        else
            SetBack();
    }

    private void SetFront()
    {
        front.SetActive(true);
        back.SetActive(false);
    }

    private void SetBack()
    {
        front.SetActive(false);
        back.SetActive(true);
    }

    private const float ChildDefaultScale = 0.64f;
    private const float ChildAddScale = 0.03f;
    private const int ChildLowerAge = 3;
    public void SetAgeScale(int age)
    {
        if (bodyShape != BodyShape.Child)
            return;

        // Example: age 3 or less gives 0.64, age 10 gives 0.64 + 0.03 × 7 = 0.85, and age 16 gives
        // 1.03, which is clamped to 1.
        float defaultScale = ChildDefaultScale + (0 < age - ChildLowerAge ? ChildAddScale * (age - ChildLowerAge) : 0);
        if (defaultScale > 1f)
            defaultScale = 1f;
        Vector3 scale = new Vector3(defaultScale, defaultScale, 1);
        front.transform.localScale = scale;
        back.transform.localScale = scale;
    }
}
