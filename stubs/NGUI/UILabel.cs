// Stand-in for NGUI's UILabel: a text widget. It keeps the text (the host's `show` prints it) and how
// the text overflows.
using UnityEngine;

public class UILabel : UIWidget
{
	public enum Overflow
	{
		ShrinkContent,
		ClampContent,
		ResizeFreely,
		ResizeHeight,
	}

	[SerializeField] string mText = "";
	[SerializeField] Overflow mOverflow = Overflow.ShrinkContent;
	[SerializeField] UIFont mFont;

	public string text
	{
		get { return mText; }
		set { mText = value ?? ""; }
	}

	public UIFont bitmapFont
	{
		get { return mFont; }
		set { mFont = value; }
	}

	public Overflow overflowMethod
	{
		get { return mOverflow; }
		set { mOverflow = value; }
	}
}
