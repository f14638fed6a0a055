/*
 * Runs the NGUI EventDelegate list onPress when the object is pressed, and onPressUp when it is
 * released.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// UIPressのイベントを登録する機能
/// </summary>
public class UIPressEventListener : MonoBehaviour
{
	public List<EventDelegate> onPress = new List<EventDelegate>();

	public List<EventDelegate> onPressUp = new List<EventDelegate>();

	void OnPress(bool pressed)
	{
		if (pressed)
		{
			// 押されているときのイベント
			EventDelegate.Execute(onPress);
		}
		else
		{
			// 離したときのイベント
			EventDelegate.Execute(onPressUp);
		}
	}
}
