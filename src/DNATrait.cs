using System;
using UnityEngine;

/// <summary>
/// One trait of the DNA screens: its thumbnail for the avatar's gender, a mark for the trait the
/// avatar was born with, a selection cursor, and a cover when the trait cannot be chosen.
/// </summary>
public class DNATrait : MonoBehaviour
{
	[SerializeField]
	private GameObject thumbnailPos;

	[SerializeField]
	private GameObject selectedObj;

	[SerializeField]
	private GameObject originObj;

	[SerializeField]
	private GameObject notAvailableObj;

	[SerializeField]
	private UILabel crystalLabel;

	private MstAvatarTrait mstData;

	private bool available = true;

	public Action<DNATrait> OnClick;

	public MstAvatarTrait MstData
	{
		get
		{
			return mstData;
		}
	}

	/// <summary>
	/// isOrigin marks the trait the avatar had before any change.
	/// </summary>
	public void Initialize(MstAvatarTrait trait, AvatarModel.Gender gender, bool isOrigin = false)
	{
		mstData = trait;
		available = true;

		Util.DeleteAllChildren(thumbnailPos.transform);
		GameObject thumbnail = Util.InstantiateTo(thumbnailPos, SingletonBehaviour<SharedPrefab>.Instance.Find("ImageLoader"));
		ImageLoader loader = thumbnail.GetComponent<ImageLoader>();
		loader.ImagePath = gender == AvatarModel.Gender.Male ? trait.ThumbnailMaleResourcePath : trait.ThumbnailFeMaleResourcePath;
		loader.Depth = 0;

		crystalLabel.text = trait.crystal.ToString();
		originObj.SetActive(isOrigin);
		notAvailableObj.SetActive(false);
		Select(false);
	}

	/// <summary>
	/// The trait stays listed but shows the cover, and a tap on it does nothing.
	/// </summary>
	public void NotAbvailable()
	{
		available = false;
		notAvailableObj.SetActive(true);
	}

	public void Select(bool isSelected)
	{
		selectedObj.SetActive(isSelected);
	}

	public void OnTraitButton()
	{
		if (!available)
		{
			return;
		}
		if (OnClick != null)
		{
			OnClick(this);
		}
	}
}
