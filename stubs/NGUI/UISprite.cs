// Stand-in for NGUI's UISprite: a widget showing a sprite of an atlas by name. It keeps the sprite name
// (the host's `show` prints it).
using UnityEngine;

public class UISprite : UIWidget
{
	[SerializeField] string mSpriteName;

	public string spriteName
	{
		get { return mSpriteName; }
		set { mSpriteName = value; }
	}
}
