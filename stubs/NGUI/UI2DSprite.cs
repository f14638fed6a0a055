// Stand-in for NGUI's UI2DSprite: a widget showing a Unity Sprite. It keeps the sprite it is given.
using UnityEngine;

public class UI2DSprite : UIWidget
{
	[SerializeField] Sprite mSprite;

	public Sprite sprite2D
	{
		get { return mSprite; }
		set { mSprite = value; }
	}
}
