using System;
using UnityEngine;

/// <summary>
/// One colour swatch of the DNA screens, with a selection cursor and a mark for the colour the
/// avatar was born with.
/// </summary>
public class DNAColor : MonoBehaviour
{
	[SerializeField]
	private UISprite colorSprite;

	[SerializeField]
	private GameObject selectedObj;

	[SerializeField]
	private GameObject originObj;

	private MstAvatarTraitColor mstData;

	public Action<DNAColor> OnClick;

	public MstAvatarTraitColor MstData
	{
		get
		{
			return mstData;
		}
	}

	public void Initialize(MstAvatarTraitColor color, bool isOrigin = false)
	{
		mstData = color;
		colorSprite.color = color.Color;
		UpdateOrigin(isOrigin);
		Select(false);
	}

	public void Select(bool isSelected)
	{
		selectedObj.SetActive(isSelected);
	}

	/// <summary>
	/// Moves the origin mark, e.g. when the eye tab switches between the left and right eye.
	/// </summary>
	public void UpdateOrigin(bool isOrigin)
	{
		originObj.SetActive(isOrigin);
	}

	public void OnColorButton()
	{
		if (OnClick != null)
		{
			OnClick(this);
		}
	}
}
