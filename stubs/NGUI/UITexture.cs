// Stand-in for NGUI's UITexture: a widget showing a texture. It keeps the texture it is given.
using UnityEngine;

public class UITexture : UIWidget
{
	[SerializeField] Texture mTexture;

	public Texture mainTexture
	{
		get { return mTexture; }
		set { mTexture = value; }
	}
}
