// Stand-in for NGUI's UIButton: a clickable widget. A click (the OnClick event that UICamera.Notify or
// the host's `tap` sends to the object) runs its onClick list while the button is enabled. It keeps the
// sprite and colour of its normal state on its target widget.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
	// The button whose onClick list is being run.
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();

	// The object whose sprite and colour show the button's state; its own object if none is set.
	public GameObject tweenTarget;

	[SerializeField] string mNormalSprite;
	[SerializeField] Color mDefaultColor = Color.white;
	bool mEnabled = true;

	// The widget showing the state: the one the target has, or (on a placeholder object, which has none)
	// the sprite that a button's object usually carries.
	UIWidget TargetWidget
	{
		get
		{
			GameObject go = tweenTarget != null ? tweenTarget : gameObject;
			UIWidget w = NGUITools.Existing<UIWidget>(go);
			return w != null ? w : go.GetComponent<UISprite>();
		}
	}

	// Clickable: the component is enabled, it was not switched off, and its collider (if it has one)
	// is on. Switching it off also switches the collider off, so no click reaches the object.
	public bool isEnabled
	{
		get
		{
			if (!enabled || !mEnabled) return false;
			Collider col = NGUITools.Existing<Collider>(gameObject);
			return col == null || col.enabled;
		}
		set
		{
			mEnabled = value;
			Collider col = NGUITools.Existing<Collider>(gameObject);
			if (col != null) col.enabled = value;
		}
	}

	public string normalSprite
	{
		get { return mNormalSprite; }
		set
		{
			mNormalSprite = value;
			UISprite sprite = TargetWidget as UISprite;
			if (sprite != null) sprite.spriteName = value;
		}
	}

	public Color defaultColor
	{
		get { return mDefaultColor; }
		set
		{
			mDefaultColor = value;
			UIWidget w = TargetWidget;
			if (w != null) w.color = value;
		}
	}

	protected virtual void OnClick()
	{
		if (current == null && isEnabled)
		{
			current = this;
			try
			{
				EventDelegate.Execute(onClick);
			}
			finally
			{
				current = null;
			}
		}
	}
}
