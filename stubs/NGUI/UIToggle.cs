// Stand-in for NGUI's UIToggle: a checkbox or, with a group number, one of a set of radio buttons. A
// click flips its value; switching one of a group on switches the others of that group off, and one of a
// group is not switched off by a click or by value unless optionCanBeNone. onChange runs when the value
// changes, and at Start for the value it starts with.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
	public static List<UIToggle> list = new List<UIToggle>();

	// The toggle whose onChange list is being run.
	public static UIToggle current;

	public int group = 0;
	public bool startsActive = false;
	public bool optionCanBeNone = false;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	bool mIsActive = true;
	bool mStarted = false;

	public bool value
	{
		get { return mStarted ? mIsActive : startsActive; }
		set
		{
			if (!mStarted) startsActive = value;
			else if (group == 0 || value || optionCanBeNone) Set(value);
		}
	}

	void Awake()
	{
		list.Add(this);
	}

	void OnDestroy()
	{
		list.Remove(this);
	}

	void Start()
	{
		if (mStarted) return;
		mIsActive = !startsActive;
		mStarted = true;
		Set(startsActive);
	}

	void OnClick()
	{
		if (!enabled) return;
		Collider col = NGUITools.Existing<Collider>(gameObject);
		if (col != null && !col.enabled) return;
		value = !value;
	}

	void Set(bool state)
	{
		if (mIsActive == state) return;
		mIsActive = state;

		if (group != 0 && state)
		{
			for (int i = 0; i < list.Count; ++i)
			{
				UIToggle t = list[i];
				if (t == this || t.group != group) continue;
				if (!t.mStarted) t.startsActive = false;
				else if (t.mIsActive) t.Set(false);
			}
		}

		UIToggle previous = current;
		current = this;
		try
		{
			EventDelegate.Execute(onChange);
		}
		finally
		{
			current = previous;
		}
	}
}
