using UnityEngine;
using System;

/// <summary>
/// DNAシーン共通
/// Root of the DNA scenes. DNAReference shows it as it is: for the chosen part (face, eyes,
/// mouth, front and back hair, eyebrows, beard) every trait of the master, with the ones the
/// family does not hold marked not available, and the colours the family holds.
/// DNAManipulate derives from it to change a child's traits. The traits and colours the family
/// holds come from /api/avatars/unique_traits (AvatarTraitModel).
/// </summary>
public class DNACommon : SingletonBehaviour<DNACommon>
{
	/// <summary>
	/// DNA特性: whether a trait prevails when inherited.
	/// </summary>
	public enum DNARelativeMerits
	{
		Dominant,
		Recessive,
	}

	//======================================================================
	// Field
	//======================================================================
	[SerializeField]
	protected UIGrid traitGrid;

	[SerializeField]
	protected UIGrid colorGrid;

	[SerializeField]
	protected Prefab dnaTraitPrefab;

	[SerializeField]
	protected Prefab dnaColorPrefab;

	[SerializeField]
	protected UIButton beardButton;

	[SerializeField]
	protected DNAHairTab hairTab;

	protected AvatarTraitModel avatarTraitModel;

	protected MstAvatarTrait.Category currentSelectCategory = MstAvatarTrait.Category.Face;

	private bool isInitialized = false;

	private bool loadingDNA = false;
	private Action onDNALoaded;

	//======================================================================
	// Property
	//======================================================================
	public bool IsInitialized
	{
		get { return isInitialized; }
	}

	//======================================================================
	// Initialize
	//======================================================================
	/// <summary>
	/// Starts on the face part; the scene is initialized once the family's DNA is loaded.
	/// </summary>
	public virtual void Initialize()
	{
		isInitialized = false;
		currentSelectCategory = MstAvatarTrait.Category.Face;
		hairTab.Initialize();
		hairTab.OnTabChanged = OnHairTabSelect;
		LoadDNA(() => isInitialized = true);
	}

	/// <summary>
	/// Loads the family's traits and colours and redraws; onLoaded runs after the redraw. A call
	/// while a load is under way waits for that load.
	/// </summary>
	protected void LoadDNA(Action onLoaded)
	{
		onDNALoaded += onLoaded;
		if (loadingDNA)
		{
			return;
		}
		loadingDNA = true;
		AvatarTraitModel.Index((AvatarTraitModel model) => {
			loadingDNA = false;
			avatarTraitModel = model;
			UpdateView();
			Action callbacks = onDNALoaded;
			onDNALoaded = null;
			if (callbacks != null)
			{
				callbacks();
			}
		});
	}

	//======================================================================
	// Tab
	//======================================================================
	/// <summary>
	/// The hair part opens on the front hair.
	/// </summary>
	protected virtual void OnSelectTabButton(MstAvatarTrait.Category category)
	{
		if (IsHairCategory(category))
		{
			hairTab.Initialize();
			category = MstAvatarTrait.Category.FrontHair;
		}
		currentSelectCategory = category;
		UpdateView();
	}

	// The part tabs' buttons.
	public void OnFaceTab()
	{
		OnSelectTabButton(MstAvatarTrait.Category.Face);
	}

	public void OnEyeTab()
	{
		OnSelectTabButton(MstAvatarTrait.Category.Eye);
	}

	public void OnMouthTab()
	{
		OnSelectTabButton(MstAvatarTrait.Category.Mouth);
	}

	public void OnHairTab()
	{
		OnSelectTabButton(MstAvatarTrait.Category.FrontHair);
	}

	public void OnEyeBrowTab()
	{
		OnSelectTabButton(MstAvatarTrait.Category.EyeBrow);
	}

	public void OnBeardTab()
	{
		OnSelectTabButton(MstAvatarTrait.Category.Beard);
	}

	public virtual void OnHairTabSelect(DNAHairTab.DNAHairTabType selectType)
	{
		currentSelectCategory = selectType == DNAHairTab.DNAHairTabType.FrontHair ? MstAvatarTrait.Category.FrontHair : MstAvatarTrait.Category.BackHair;
		UpdateView();
	}

	private static bool IsHairCategory(MstAvatarTrait.Category category)
	{
		return category == MstAvatarTrait.Category.FrontHair || category == MstAvatarTrait.Category.BackHair;
	}

	//======================================================================
	// View
	//======================================================================
	/// <summary>
	/// Rebuilds the trait and colour lists of the current part. Until the DNA is loaded the lists
	/// stay empty. Colours of back hair, eyebrows and beard are the front hair's.
	/// </summary>
	protected virtual void UpdateView()
	{
		hairTab.gameObject.SetActive(IsHairCategory(currentSelectCategory));
		Util.DeleteAllChildren(traitGrid.transform);
		Util.DeleteAllChildren(colorGrid.transform);
		if (avatarTraitModel == null)
		{
			return;
		}

		foreach (MstAvatarTrait trait in Mst.Instance.mstAvatarTrait)
		{
			if (trait.category == currentSelectCategory)
			{
				GenerateDNATrait(traitGrid, trait);
			}
		}

		MstAvatarTrait.Category colorCategory = MstAvatarTraitColor.ConvertToUsingTraitCategory(currentSelectCategory);
		foreach (MstAvatarTraitColor color in Mst.Instance.mstAvatarTraitColor)
		{
			if (color.category == colorCategory)
			{
				GenerateDNAColor(colorGrid, color);
			}
		}

		traitGrid.Reposition();
		colorGrid.Reposition();
	}

	/// <summary>
	/// Thumbnails follow the family head's gender.
	/// </summary>
	protected virtual void GenerateDNATrait(UIGrid parent, MstAvatarTrait trait)
	{
		GameObject original = Util.InstantiateTo(parent.gameObject, dnaTraitPrefab);
		original.name = string.Format("DNATRait_{0}", trait.id);
		DNATrait script = original.GetComponent<DNATrait>();
		script.Initialize(trait, SingletonBehaviour<AvatarManager>.Instance.FamilyHead.gender);
		if (!Array.Exists(avatarTraitModel.mstAvatarTraitIds, i => i == trait.id))
		{
			script.NotAbvailable();
		}
	}

	/// <summary>
	/// Only the colours the family holds are listed.
	/// </summary>
	protected virtual void GenerateDNAColor(UIGrid parent, MstAvatarTraitColor color)
	{
		if (!Array.Exists(avatarTraitModel.mstAvatarTraitColorIds, i => i == color.id))
		{
			return;
		}
		GameObject original = Util.InstantiateTo(parent.gameObject, dnaColorPrefab);
		original.name = string.Format("DNAColor_{0}", color.id);
		DNAColor script = original.GetComponent<DNAColor>();
		script.Initialize(color);
	}
}
