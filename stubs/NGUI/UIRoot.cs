// Stand-in for NGUI's UIRoot: the top of a UI, giving the height the UI is laid out for.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public enum Scaling
	{
		PixelPerfect,
		FixedSize,
		FixedSizeOnMobiles,
	}

	public Scaling scalingStyle = Scaling.PixelPerfect;
	public int manualHeight = 720;
	public int minimumHeight = 320;
	public int maximumHeight = 1536;

	// The height the UI is laid out for: the manual height when fixed, else the screen height kept
	// within the minimum and maximum.
	public int activeHeight
	{
		get
		{
			if (scalingStyle == Scaling.FixedSize || scalingStyle == Scaling.FixedSizeOnMobiles) return manualHeight;
			return Mathf.Clamp(Screen.height, minimumHeight, maximumHeight);
		}
	}
}
