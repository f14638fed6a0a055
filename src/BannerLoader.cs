using System;
using UnityEngine;

/// <summary>
/// Shows an event or news banner in its UITexture: the image file at a path on the asset server,
/// downloaded and decoded (PNG or JPEG). A banner that fails to load stays blank; it raises no
/// error window.
/// </summary>
public class BannerLoader : MonoBehaviour
{
	[SerializeField]
	private UITexture texture;

	private string imagePath;
	private Texture2D loadedTexture;

	/// <summary>
	/// path is relative to Net.HTTP.AssetBaseUrl. A later call replaces the image of an earlier one.
	/// </summary>
	public void LoadImage(string path)
	{
		imagePath = path;
		texture.mainTexture = null;

		Net.HTTP.GetAssetBundle(path,
			(byte[] data, ZaldeTia.HTTP http) => {
				if (this == null || path != imagePath)
				{
					return;
				}
				if (loadedTexture != null)
				{
					Destroy(loadedTexture);
				}
				loadedTexture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
				loadedTexture.LoadImage(data);
				texture.mainTexture = loadedTexture;
			},
			(ZaldeTia.HTTP http) => false);
	}

	private void OnDestroy()
	{
		if (loadedTexture != null)
		{
			Destroy(loadedTexture);
		}
	}
}
