// Stand-in for NGUI's TweenColor: tweens the colour of the widget on its object.
using UnityEngine;

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	/// <summary>
	/// Drives only a UIWidget's colour; NGUI's TweenColor also tints lights and materials.
	/// </summary>
	Color value
	{
		get
		{
			UIWidget w = NGUITools.Existing<UIWidget>(gameObject);
			return w != null ? w.color : Color.white;
		}
		set
		{
			UIWidget w = NGUITools.Existing<UIWidget>(gameObject);
			if (w != null) w.color = value;
		}
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Color.Lerp(from, to, factor);
	}

	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		TweenColor comp = Begin<TweenColor>(go, duration);
		comp.from = comp.value;
		comp.to = color;
		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}
