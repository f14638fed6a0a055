/*
 * Makes SpriteRenderers nested under an NGUI hierarchy draw consistently with the widgets around
 * them. Start finds the nearest clipping panel and gives all child renderers one shared material
 * copy, which is clipped if a clipping material is set. LateUpdate then pushes the clip
 * parameters, places the render queue just above the nearest ancestor draw call or panel, and
 * applies the product of the ancestor alphas. Subclasses can change the final queue through
 * AdjustRenderQueue.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class NGUIContentBase : MonoBehaviour
{
    [SerializeField]
    protected Material clippingMaterial;

    protected UIPanel uiPanel;
    protected bool isClip;

    protected List<SpriteRenderer> cachedRenderers;
    protected Material cachedMaterial;
    protected UIRoot root;
    protected Transform cachedTransform;
    protected int renderQueue = 3000;
    /// <summary>
    /// Caches GetComponent results per ancestor, including null results. An entry is never
    /// refreshed, so a component added to an ancestor after its first lookup is not seen.
    /// </summary>
    private Dictionary<Transform, UIWidget> widgetCache = new Dictionary<Transform, UIWidget>();
    private Dictionary<Transform, UIPanel> panelCache = new Dictionary<Transform, UIPanel>();

    protected virtual void OnDestroy()
    {
        // The material was created in Start with new Material and belongs to this object alone, so
        // it is destroyed here.
        if (cachedMaterial != null)
        {
            DestroyImmediate(cachedMaterial);
            cachedMaterial = null;
        }
    }

    protected virtual void Start()
    {
        root = NGUITools.FindInParents<UIRoot>(gameObject);
        cachedTransform = transform;
        uiPanel = UIPanel.Find(cachedTransform);
        // Walks up to the first ancestor panel that clips; if none does, the sprites are not
        // clipped.
        while (uiPanel != null && !uiPanel.hasClipping)
        {
            uiPanel = uiPanel.parentPanel;
        }

        cachedRenderers = Util.GetAllComponents<SpriteRenderer>(gameObject);
        if (cachedRenderers.Count > 0)
        {
            if (uiPanel != null && clippingMaterial != null)
            {
                isClip = true;
                cachedMaterial = new Material(clippingMaterial);
            }
            else
            {
                if (clippingMaterial == null)
                {
                    Debug.LogWarning("Warning: Clipping Material is null. - " + gameObject.name);
                }
                // Copies the first renderer's material, so setting the per-object render queue
                // does not change other users of the shared asset.
                cachedMaterial = new Material(cachedRenderers[0].sharedMaterial);
            }
            foreach (SpriteRenderer t in cachedRenderers)
            {
                t.sharedMaterial = cachedMaterial;
            }
        }
    }

    protected virtual void LateUpdate()
    {
        if (cachedRenderers.Count > 0)
        {
            if (isClip)
            {
                Vector4 clipRange = CalculateClipRange();
                Vector4 clipArgs = CalculateClipArguments(clipRange);
                cachedMaterial.SetVector("_ClipRange", clipRange);
                cachedMaterial.SetVector("_ClipArgs", clipArgs);
            }
            UpdateRenderingOrder();
            UpdateAlpha();
        }
    }

    protected Vector4 CalculateClipRange()
    {
        Vector4 clipRange = uiPanel.drawCallClipRange;
        // The clip centre is converted from panel-local to world space. The size is scaled by the
        // panel's lossy scale times ScreenAdjust.
        Vector3 vector = uiPanel.cachedTransform.TransformPoint(new Vector3(clipRange.x, clipRange.y));
        clipRange.x = vector.x;
        clipRange.y = vector.y;
        Vector3 lossyScale = ScreenAdjust() * uiPanel.cachedTransform.lossyScale;
        clipRange.z *= lossyScale.x;
        clipRange.w *= lossyScale.y;
        return clipRange;
    }

    protected Vector4 CalculateClipArguments(Vector4 clipRange)
    {
        Vector2 aspectRatio = new Vector2(1000f, 1000f);
        Vector2 clipSoftness = uiPanel.clipSoftness;
        // Zero softness leaves 1000, a hard edge. Otherwise the value is size over softness; for
        // example, a width of 400 with a softness of 20 gives 20. The three-argument Vector4 sets
        // w to 0.
        if (clipSoftness.x > 0f)
        {
            aspectRatio.x = clipRange.z / clipSoftness.x;
        }
        if (clipSoftness.y > 0f)
        {
            aspectRatio.y = clipRange.w / clipSoftness.y;
        }
        return new Vector4(aspectRatio.x, aspectRatio.y, ScreenAdjust());
    }

    protected float ScreenAdjust()
    {
        // Uses half the root's active height, or 320 when no UIRoot was found.
        return root != null ? root.activeHeight * 0.5f : 320f;
    }

    private UIWidget GetComponentOrCacheUIWidget(Transform t)
    {
        if (!widgetCache.ContainsKey(t))
        {
            UIWidget w = t.GetComponent<UIWidget>();
            widgetCache.Add(t, w);
            return w;
        }
        else
        {
            return widgetCache[t];
        }
    }

    private UIPanel GetComponentOrCacheUIPanel(Transform t)
    {
        if (!panelCache.ContainsKey(t))
        {
            UIPanel p = t.GetComponent<UIPanel>();
            panelCache.Add(t, p);
            return p;
        }
        else
        {
            return panelCache[t];
        }
    }

    protected void UpdateRenderingOrder()
    {
        Transform parent = cachedTransform.parent;
        int before = renderQueue;
        // Stops below the UI root. The first enabled widget with a draw call wins over a panel on
        // the same transform, and the value is that queue plus 1. With no match, the previous
        // queue stays, starting at 3000.
        while (parent != null && (root == null || parent.gameObject != root.gameObject))
        {
            UIWidget widget = GetComponentOrCacheUIWidget(parent);
            if (widget != null && widget.enabled && widget.drawCall != null)
            {
                before = (widget.drawCall.finalRenderQueue + 1);
                break;
            }
            UIPanel panel = GetComponentOrCacheUIPanel(parent);
            if (panel != null && panel.enabled)
            {
                before = (panel.startingRenderQueue + 1);
                break;
            }
            parent = parent.parent;
        }
        renderQueue = AdjustRenderQueue(before);
        cachedMaterial.renderQueue = renderQueue;
    }

    protected virtual int AdjustRenderQueue(int before)
    {
        return before;
    }

    /// <summary>
    /// Multiplies the alphas of all ancestors below the root, using the widget's alpha when the
    /// widget is enabled and otherwise the panel's. For example, a panel at 0.5 and a widget at 0.8
    /// give 0.4. This value replaces each renderer's own alpha and keeps its RGB.
    /// </summary>
    protected void UpdateAlpha()
    {
        Transform parent = cachedTransform.parent;
        float alphaInInheritance = 1.0f;
        while (parent != null && (root == null || parent.gameObject != root.gameObject))
        {
            UIWidget widget = GetComponentOrCacheUIWidget(parent);
            if (widget != null && widget.enabled)
            {
                alphaInInheritance *= widget.alpha;
            }
            else
            {
                UIPanel panel = GetComponentOrCacheUIPanel(parent);
                if (panel != null && panel.enabled)
                {
                    alphaInInheritance *= panel.alpha;
                }
            }
            parent = parent.parent;
        }
        foreach (SpriteRenderer r in cachedRenderers)
        {
            Color color = r.color;
            color.a = alphaInInheritance;
            r.color = color;
        }
    }
}
