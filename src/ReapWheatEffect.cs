/*
 * Shows the sprite passed to Initialize on a child SpriteRenderer; OnParticleStart spawns the
 * particle prefab under this object's parent, and OnFinish destroys the effect.
 */
using UnityEngine;

public class ReapWheatEffect : MonoBehaviour
{
    [SerializeField]
    private GameObject particlePrefab;

    public void Initialize(Sprite sprite)
    {
        var picture = base.gameObject.GetComponentInChildren<SpriteRenderer>();
        picture.sprite = sprite;
    }

    private void OnParticleStart()
    {
        Util.InstantiateTo(this.transform.parent.gameObject, this.particlePrefab);
    }

    private void OnFinish()
    {
        Destroy(base.gameObject);
    }
}
