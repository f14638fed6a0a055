using UnityEngine;

/// <summary>
/// Shows the image at an asset path (ImagePath) in its UITexture, loaded through AssetManager.
/// While it loads, a loading icon covers the texture unless LoadingIconFlg is off. Depth is the
/// texture's depth and the icon's.
/// </summary>
public class ImageLoader : MonoBehaviour
{
	[SerializeField]
	private UITexture texture;

	private string imagePath;
	private int depth;
	private bool loadingIconFlg = true;
	private LoadingIcon loadingIcon;

	public bool LoadingIconFlg
	{
		get { return loadingIconFlg; }
		set { loadingIconFlg = value; }
	}

	public int Depth
	{
		get { return depth; }
		set
		{
			depth = value;
			texture.depth = value;
			if (loadingIcon != null)
			{
				loadingIcon.Initialize(value);
			}
		}
	}

	/// <summary>
	/// Setting it starts the load; the image of an earlier path still loading is dropped.
	/// </summary>
	public string ImagePath
	{
		get { return imagePath; }
		set
		{
			imagePath = value;
			Load(value);
		}
	}

	private void Load(string path)
	{
		texture.mainTexture = null;
		if (loadingIconFlg && loadingIcon == null)
		{
			loadingIcon = SingletonBehaviour<UIManager>.Instance.CopyLoadingIconTo(gameObject, depth);
		}

		SingletonBehaviour<AssetManager>.Instance.Get<Texture2D>(path, (Texture2D loaded) => {
			// The loader may be gone, or showing another path by now.
			if (this == null || path != imagePath)
			{
				return;
			}
			texture.mainTexture = loaded;
			if (loadingIcon != null)
			{
				Destroy(loadingIcon.gameObject);
				loadingIcon = null;
			}
		});
	}
}
