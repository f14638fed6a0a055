// Stand-in for NGUI's UIInput: a text field. It keeps the value and shows it on its label; onChange runs
// when the value changes, and Submit (what pressing return does; the host's `type` sets the value and
// calls it) runs onSubmit.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	// The field whose onSubmit or onChange list is being run.
	public static UIInput current;

	[SerializeField] UILabel mLabel;
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] string mValue = "";

	// The label that shows the value: the one given, else the one on the field's object or under it (on a
	// placeholder object of the engine stand-in, which has none, one is added to it).
	public UILabel label
	{
		get
		{
			if (mLabel == null) mLabel = GetComponentInChildren<UILabel>();
			return mLabel;
		}
	}

	public string value
	{
		get { return mValue; }
		set
		{
			if (value == null) value = "";
			if (mValue == value) return;
			mValue = value;
			UILabel l = label;
			if (l != null) l.text = value;
			Run(onChange);
		}
	}

	public void Submit()
	{
		if (!NGUITools.GetActive(this)) return;
		Run(onSubmit);
	}

	void Run(List<EventDelegate> list)
	{
		if (current != null) return;
		current = this;
		try
		{
			EventDelegate.Execute(list);
		}
		finally
		{
			current = null;
		}
	}
}
