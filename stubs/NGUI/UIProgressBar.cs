// Stand-in for NGUI's UIProgressBar: a bar showing a value from 0 to 1 (also the scroll bars of a scroll
// view). onChange runs when the value changes.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
	// The bar whose onChange list is being run.
	public static UIProgressBar current;

	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected float mValue = 1f;

	public float value
	{
		get { return mValue; }
		set
		{
			float val = Mathf.Clamp01(value);
			if (mValue == val) return;
			mValue = val;
			if (current != null) return;
			current = this;
			try
			{
				EventDelegate.Execute(onChange);
			}
			finally
			{
				current = null;
			}
		}
	}
}
