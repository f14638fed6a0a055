// Stand-in for NGUI's UICenterOnChild: on a grid or table inside a scroll view, it brings a chosen child
// to the centre of the scroll view's panel and reports it through onCenter. Here it moves at once.
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
	public delegate void OnCenterCallback(GameObject centeredObject);

	public OnCenterCallback onCenter;

	public void CenterOn(Transform target)
	{
		if (target == null) return;
		UIScrollView sv = NGUITools.FindInParents<UIScrollView>(gameObject);
		UIPanel panel = sv != null ? sv.panel : null;
		if (panel != null)
		{
			// The target's place in the panel's space, against the centre of the clip region.
			Transform pt = panel.cachedTransform;
			Vector3 local = pt.InverseTransformPoint(target.position);
			Vector4 clip = panel.drawCallClipRange;
			Vector3 offset = new Vector3(local.x - clip.x, local.y - clip.y, 0f);
			sv.MoveRelative(-offset);
		}
		if (onCenter != null) onCenter(target.gameObject);
	}
}
