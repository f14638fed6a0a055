// Stand-in for NGUI's TweenAlpha: tweens the alpha of the widget (or else the panel) on its object.
using UnityEngine;

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		float a = Mathf.Lerp(from, to, factor);
		UIWidget w = NGUITools.Existing<UIWidget>(gameObject);
		if (w != null)
		{
			w.alpha = a;
			return;
		}
		UIPanel p = NGUITools.Existing<UIPanel>(gameObject);
		if (p != null) p.alpha = a;
	}
}
