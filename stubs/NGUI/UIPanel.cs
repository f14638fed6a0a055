// Stand-in for NGUI's UIPanel: the container that NGUI draws its widgets in, with a depth, a render
// queue and an optional clip region. Nothing is drawn here; it keeps that state, and the list of
// enabled panels.
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	public enum RenderQueue
	{
		Automatic,
		StartAt,
		Explicit,
	}

	public enum Clipping
	{
		None,
		TextureMask,
		SoftClip,
		ConstrainButDontClip,
	}

	public static List<UIPanel> list = new List<UIPanel>();

	public RenderQueue renderQueue = RenderQueue.Automatic;
	public int startingRenderQueue = 3000;
	public int sortingOrder = 0;
	public Clipping clipping = Clipping.None;

	[SerializeField] int mDepth = 0;
	[SerializeField] float mAlpha = 1f;
	[SerializeField] Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
	[SerializeField] Vector2 mClipSoftness = new Vector2(4f, 4f);
	[SerializeField] Vector2 mClipOffset = Vector2.zero;

	Transform mTrans;

	public Transform cachedTransform
	{
		get
		{
			if (mTrans == null) mTrans = transform;
			return mTrans;
		}
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	public bool hasClipping
	{
		get { return clipping == Clipping.SoftClip || clipping == Clipping.TextureMask; }
	}

	public Vector2 clipSoftness
	{
		get { return mClipSoftness; }
		set { mClipSoftness = value; }
	}

	public Vector2 clipOffset
	{
		get { return mClipOffset; }
		set { mClipOffset = value; }
	}

	// The clip region that is in force (centre x, y and size z, w in the panel's space): the base region
	// moved by the clip offset.
	public Vector4 drawCallClipRange
	{
		get { return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w); }
	}

	// The nearest panel above this one.
	public UIPanel parentPanel
	{
		get
		{
			Transform t = cachedTransform.parent;
			return t != null ? Find(t) : null;
		}
	}

	// One above the highest depth of the enabled panels.
	public static int nextUnusedDepth
	{
		get
		{
			int highest = int.MinValue;
			for (int i = 0; i < list.Count; ++i)
				highest = Mathf.Max(highest, list[i].depth);
			return highest == int.MinValue ? 0 : highest + 1;
		}
	}

	// The panel on the given object or the nearest one above it.
	public static UIPanel Find(Transform trans)
	{
		return NGUITools.FindInParents<UIPanel>(trans);
	}

	public void Refresh() { }

	protected virtual void OnEnable()
	{
		if (!list.Contains(this)) list.Add(this);
	}

	protected virtual void OnDisable()
	{
		list.Remove(this);
	}
}
