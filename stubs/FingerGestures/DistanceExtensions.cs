// Stands in for FingerGestures: its distance extension, Centimeters, which turns a distance in screen
// pixels into centimetres at the screen's dpi.
using UnityEngine;

public static class FingerGesturesDistanceExtensions
{
	public static float Centimeters(this float pixels)
	{
		return pixels / Screen.dpi * 2.54f;
	}
}
