// Stand-in for NGUI's NGUIMath: the bounds of the widgets under a transform, in that transform's space.
using UnityEngine;

public static class NGUIMath
{
	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, bool considerInactive)
	{
		return CalculateRelativeWidgetBounds(relativeTo, relativeTo, considerInactive);
	}

	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content, bool considerInactive)
	{
		if (relativeTo == null || content == null) return new Bounds(Vector3.zero, Vector3.zero);

		UIWidget[] widgets = content.GetComponentsInChildren<UIWidget>(considerInactive);
		bool any = false;
		Vector3 min = Vector3.zero;
		Vector3 max = Vector3.zero;

		foreach (UIWidget w in widgets)
		{
			if (!considerInactive && !w.enabled) continue;
			Transform wt = w.transform;
			float hw = w.width * 0.5f;
			float hh = w.height * 0.5f;
			// The four corners are placed symmetrically about the widget's transform, whereas NGUI
			// offsets them by the widget's pivot.
			Vector3[] corners =
			{
				new Vector3(-hw, -hh, 0f),
				new Vector3(-hw, hh, 0f),
				new Vector3(hw, hh, 0f),
				new Vector3(hw, -hh, 0f),
			};
			foreach (Vector3 c in corners)
			{
				Vector3 v = relativeTo.InverseTransformPoint(wt.TransformPoint(c));
				if (!any)
				{
					min = v;
					max = v;
					any = true;
				}
				else
				{
					min = Vector3.Min(min, v);
					max = Vector3.Max(max, v);
				}
			}
		}

		if (!any) return new Bounds(Vector3.zero, Vector3.zero);
		return new Bounds((min + max) * 0.5f, max - min);
	}
}
