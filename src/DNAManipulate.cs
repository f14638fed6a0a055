/*
 * Lets the player edit one avatar's traits and colors against a saved baseline, then pay crystals
 * to apply the changes. DNAManipulate takes two clones of the same stored avatar: an editable
 * working model and a baseline. Each click changes the working model and refreshes the crystal
 * cost, the preview and the grid highlights. On decide, DNAManipulateConfirmWindow shows before
 * and after thumbnails with change markers. Its OK button tries to consume crystals and then calls
 * back through onUseCrystal into OnUseDiamondButton, which runs TraitManipulate and moves to the
 * Ingame scene.
 */
using System;
using UnityEngine;
using System.Collections.Generic;


public class DNAManipulate : DNACommon
{
	[SerializeField]
	private UILabel diamondLabel;
	[SerializeField]
	private DNAEyeTab eyeTab;
	[SerializeField]
	private GameObject NGUIAvatarPos;
	[SerializeField]
	private Prefab NGUIAvatarPrefab;
	private NguiAvatarViewer viewer;
	/// <summary>
	/// Working model; every trait and color click writes here.
	/// </summary>
	private AvatarModel avatarModel;
	/// <summary>
	/// Baseline taken at Initialize; used for the cost, the origin markers and the confirm window's
	/// "before" column.
	/// </summary>
	private AvatarModel beforeAvatarModel;

	public override void Initialize()
	{
		base.Initialize();
		
		eyeTab.Initialize();
		eyeTab.OnTabChanged = OnEyeTabSelect;
		
		avatarModel = SingletonBehaviour<AvatarManager>.Instance
			.FindModelByIDFromUnworkable(SingletonBehaviour<AvatarManager>.Instance.DNAManipulateAvatarId).Clone();
		// Both models come from the same stored avatar, so right after Initialize the cost diff
		// shown in diamondLabel starts from this pair being equal.
		beforeAvatarModel = avatarModel.Clone();
		
		InitializeAvatarView();
		
		OnSelectTabButton(MstAvatarTrait.Category.Face);
		
		// Female avatars get no beard tab; the confirm window likewise shows no beard thumbnail
		// for them.
		if (avatarModel.gender == AvatarModel.Gender.Female)
		{
			beardButton.gameObject.SetActive(false);
		}

		// Once LoadDNA finishes, the callback highlights the Face trait and color again.
		LoadDNA(delegate {
			var trait = avatarModel.traits.FindByMstAvatarTraitCategory(MstAvatarTrait.Category.Face,
			                                                                    AvatarModel.Traits.Option.None);
			TraitSelectedObjChange(trait.MstAvatarTrait);
			ColorSelectedObjChange(trait.MstAvatarTraitColor);
		});
	}
	
	protected override void OnSelectTabButton(MstAvatarTrait.Category category)
	{
		base.OnSelectTabButton(category);
		// The gene lookup uses traitOption, so on the Eye tab the color highlight follows the
		// active left or right eye. The trait highlight uses VisualizeTrait instead.
		AvatarModel.Traits.Gene gene = avatarModel.traits.FindByMstAvatarTraitCategory(category,traitOption(category));
		TraitSelectedObjChange(avatarModel.traits.VisualizeTrait(category));
		ColorSelectedObjChange(gene.MstAvatarTraitColor);
	}

	protected override void UpdateView()
	{
		base.UpdateView();
		UpdateOutsideView();
	}
	
	
	private void UpdateOutsideView()
	{
		// The cost is recomputed from the working model's difference against the baseline on every
		// refresh.
		diamondLabel.text =  avatarModel.traits.DNAChangeSumCrystal(beforeAvatarModel).ToString();
		if (viewer != null)
		{
			viewer.UpdateView(avatarModel);
		}
		if (avatarModel != null)
		{
			// Resets the costume to the gender's default on each refresh.
			avatarModel.costume.MstCostume = MstCostume.FindDefaultCostume(avatarModel.gender);
		}
		// The eye side tab is only visible while the Eye category is selected.
		eyeTab.gameObject.SetActive(currentSelectCategory == MstAvatarTrait.Category.Eye);		
	}

	/// <summary>
	/// 見た目の変換
	/// </summary>
	public void OnDNATraitClicked(DNATrait dnaTrait)
	{
		// Passes the baseline and the allowed trait ids from avatarTraitModel along with the
		// clicked trait.
		avatarModel.traits.UpdateTrait(beforeAvatarModel, dnaTrait.MstData, avatarTraitModel.mstAvatarTraitIds);
		UpdateOutsideView();
		TraitSelectedObjChange(dnaTrait.MstData);
	}

	/// <summary>
	/// 色の変更
	/// </summary>
	
	public void OnDNAColorClicked(DNAColor dnaColor)
	{
		// For eyes the color goes to the side chosen in eyeTab; every other category uses
		// Option.None.
		avatarModel.traits.UpdateColorTrait(dnaColor.MstData, traitOption(dnaColor.MstData.category));
		UpdateOutsideView();
		ColorSelectedObjChange(dnaColor.MstData);
	}

	/// <summary>
	/// Maps a category to the gene option used for lookups. Eye with the Left tab gives LeftEye,
	/// Eye with any other tab value gives RightEye, and every other category, hair included, gives
	/// None.
	/// </summary>
	private AvatarModel.Traits.Option traitOption(MstAvatarTrait.Category category )
	{

		AvatarModel.Traits.Option result = AvatarModel.Traits.Option.None;
		if (category == MstAvatarTrait.Category.Eye)
		{
			if (eyeTab.CurrentDNAEyeTabType == DNAEyeTab.DNAEyeTabType.Left)
			{
				result = AvatarModel.Traits.Option.LeftEye;
			}
			else
			{
				result = AvatarModel.Traits.Option.RightEye;
			}
		}

		return result;
	}

	/// <summary>
	/// アバタービュー作成
	/// </summary>
	private void InitializeAvatarView()
	{
		// Places the front view at x = -100 and the back view at x = 55, both at scale 2. It then
		// swaps the prefab's control and renderer components for an NguiAvatarViewer;
		// UpdateOutsideView skips the preview while viewer is null.
		GameObject avatarObj = Util.InstantiateTo(NGUIAvatarPos, NGUIAvatarPrefab);
		avatarObj.transform.FindChild("AvatarFront").transform.localPosition = new Vector2(-100, 0);
		avatarObj.transform.FindChild("AvatarFront").transform.localScale = new Vector3(2, 2, 2);
		avatarObj.transform.FindChild("AvatarBack").gameObject.SetActive(true);
		avatarObj.transform.FindChild("AvatarBack").transform.localPosition = new Vector2(55, 0);
		avatarObj.transform.FindChild("AvatarBack").transform.localScale = new Vector3(2, 2, 2);
		Destroy(avatarObj.GetComponent<NGUIAvatarControl>());
		Destroy(avatarObj.GetComponent<AvatarPartsRenderer>());

		viewer = avatarObj.AddComponent<NguiAvatarViewer>();
		viewer.Initialize(true);
	}

	/// <summary>
	/// 決定ボタン
	/// </summary>
	public void OnDecidedButton()
	{
		// If nothing differs from the baseline, only an information dialog appears. Otherwise the
		// confirm window gets the cost, and the cost is computed again when OK proceeds.
		if (avatarModel.traits.IsDiffDNA(beforeAvatarModel))
		{
			var ret =DNAManipulateConfirmWindow.Generate(avatarModel.traits.DNAChangeSumCrystal(beforeAvatarModel), Localization.Get("DNAManipulate.ChangeConfirm.OK"),
			                             Localization.Get("DNAManipulate.ChangeConfirm.Cancel"), beforeAvatarModel, avatarModel);
			ret.onUseCrystal = delegate(Action<int, Vector3> applyMethod) {
				OnUseDiamondButton(avatarModel.traits.DNAChangeSumCrystal(beforeAvatarModel), applyMethod);
			};
		}
		else
		{
			ConfirmDialog.Generate(Localization.Get("DNAManipulate.NotChange"), Localization.Get("DNAManipulate.NotChange.OK"));
		}
	}

	public override void OnHairTabSelect(DNAHairTab.DNAHairTabType selectType)
	{
		base.OnHairTabSelect(selectType);
		// Re-highlights the trait of the current category after the hair tab changes; traitOption
		// yields None here because hair is not Eye.
		AvatarModel.Traits.Gene gene = avatarModel.traits.FindByMstAvatarTraitCategory(currentSelectCategory, traitOption(currentSelectCategory));

		TraitSelectedObjChange(gene.MstAvatarTrait);
	}

	/// <summary>
	/// タブ変更のイベント
	/// </summary>
	public void OnEyeTabSelect(DNAEyeTab.DNAEyeTabType selectType)
	{
		// Switching eye side refreshes only the color highlight, since the two eyes are separate
		// genes with their own colors.
		AvatarModel.Traits.Gene gene = avatarModel.traits.FindByMstAvatarTraitCategory(currentSelectCategory, traitOption(currentSelectCategory));
		ColorSelectedObjChange(gene.MstAvatarTraitColor);
	}	


	private void ColorSelectedObjChange(MstAvatarTraitColor color)
	{
		foreach (Transform child in colorGrid.GetChildList())
		{
			DNAColor mDnaColor = child.gameObject.GetComponent<DNAColor>();
			// Highlights the color whose id matches. On the Eye category it also marks the
			// baseline color of the current side as the origin.
			mDnaColor.Select(mDnaColor.MstData.id == color.id);
			if (currentSelectCategory == MstAvatarTrait.Category.Eye)
			{
				AvatarModel.Traits.Gene beforeColor = beforeAvatarModel.traits.FindByMstAvatarTraitCategory(currentSelectCategory, traitOption(currentSelectCategory));
				mDnaColor.UpdateOrigin(mDnaColor.MstData.id == beforeColor.mstAvatarTraitColorId);
			}
		}
	}

	private void TraitSelectedObjChange(MstAvatarTrait trait)
	{
		foreach (Transform child in traitGrid.GetChildList())
		{
			DNATrait mDnaTrait = child.gameObject.GetComponent<DNATrait>();
			mDnaTrait.Select(mDnaTrait.MstData.id == trait.id);
		}
	}

	protected override void GenerateDNATrait(UIGrid parent, MstAvatarTrait trait)
	{
		var original = Util.InstantiateTo(parent.gameObject, dnaTraitPrefab);
		
		var script = original.GetComponent<DNATrait>();
		// The item is flagged as origin when its id equals the baseline's visualized trait for
		// that category.
		script.Initialize(trait, beforeAvatarModel.gender, beforeAvatarModel.traits.VisualizeTrait(trait.category).id == trait.id);
		
		script.name = string.Format("DNATRait_{0}", trait.id);
		script.OnClick = OnDNATraitClicked;
		
		// Traits whose id is absent from avatarTraitModel.mstAvatarTraitIds are still created but
		// marked with NotAbvailable.
		if (!Array.Exists(avatarTraitModel.mstAvatarTraitIds, i => i == trait.id))
		{
			script.NotAbvailable();
		}
	}

	protected override void GenerateDNAColor(UIGrid parent, MstAvatarTraitColor color)
	{
		// Mouth gets no color items at all, whether it is the selected category or the color's own
		// category.
		if (currentSelectCategory == MstAvatarTrait.Category.Mouth || color.category == MstAvatarTrait.Category.Mouth)
		{
			return;
		}
		// The origin color is looked up for the current category and eye side in the baseline.
		AvatarModel.Traits.Gene origin = beforeAvatarModel.traits.FindByMstAvatarTraitCategory(
			                                 currentSelectCategory, traitOption(currentSelectCategory));
		
		var original = Util.InstantiateTo(parent.gameObject, dnaColorPrefab);
		original.name = string.Format("DNAColor_{0}", color.id);
		
		var script = original.GetComponent<DNAColor>();
		script.Initialize(color, origin.mstAvatarTraitColorId == color.id);
		script.OnClick = OnDNAColorClicked;
	}

	public void OnUseDiamondButton(int needCrystal, Action<int, Vector3> applyMethod)
	{
		// Before TraitManipulate runs, sets the working model's id back to the stored avatar's id.
		avatarModel.id = SingletonBehaviour<AvatarManager>.Instance.FindModelByIDFromUnworkable(SingletonBehaviour<AvatarManager>.Instance.DNAManipulateAvatarId).id;
		avatarModel.TraitManipulate(delegate {
			// Hands the crystal amount to the window's wrapped callback with Vector3.zero as the
			// position, then leaves for the Ingame scene.
			if (applyMethod != null) { applyMethod(needCrystal, Vector3.zero); }
			SceneController.Current.MoveScene("Ingame");
		}, null);
	}
}


/// <summary>
/// Inspector entry for one part category: the object to hide, a container that receives the
/// thumbnail, and a main and a sub color sprite.
/// </summary>
[Serializable]
public class DNAPartImage
{
	public MstAvatarTrait.Category category;

	public GameObject avatarParts;

	public GameObject genderView;

	public UISprite mainColorView;

	public UISprite subColorView;

}

/// <summary>
/// Adds markers that switch on when the trait, the main color or the sub color differs from the
/// baseline.
/// </summary>
[Serializable]
public class AfterDNAPartImage: DNAPartImage
{
	public GameObject changeMarker;
	public GameObject changeMainColorMarker;
	public GameObject changeSubColorMarker;
}


public class DNAManipulateConfirmWindow : ConfirmDialog
{
	/// <summary>
	/// Depth given to every thumbnail ImageLoader the window creates.
	/// </summary>
	[SerializeField]
	int itemDepth = 500;
	[SerializeField]
	private UILabel crystalLabel;
	[SerializeField]
	private List<DNAPartImage> beforItems;
	[SerializeField]
	private List<AfterDNAPartImage> afterItems;
	[SerializeField]
	private UIGrid hairBeforGrid;
	[SerializeField]
	private UIGrid hairAfterGrid;
	[SerializeField]
	private string crystalUseSE = "se_common_pay_use";


	private int needCrystal;
	private AvatarModel beforModel;
	private AvatarModel afterModel;
	/// <summary>
	/// Set by the caller after Generate. It receives an action that applies the charged amount,
	/// unlocks the buttons, plays crystalUseSE and closes the window.
	/// </summary>
	public Action<Action<int, Vector3>> onUseCrystal;

	

	public static DNAManipulateConfirmWindow Generate(int needCrystal, string okString, string cancelString,
	                                                  AvatarModel beforModel, AvatarModel afterModel)
	{
		DNAManipulateConfirmWindow mDnaManipulateConfirmWindow =
			SingletonBehaviour<UIManager>.Instance.PresentUI<DNAManipulateConfirmWindow>("DNAManipulateConfirmWindow");
		mDnaManipulateConfirmWindow.Initialize(needCrystal, okString, cancelString, beforModel, afterModel);
		return mDnaManipulateConfirmWindow; 
	}
	
	protected void Initialize(int needCrystal, string okString, string cancelString, AvatarModel beforModel, AvatarModel afterModel)
	{
		this.needCrystal = needCrystal;
		crystalLabel.text = needCrystal.ToString();
		this.beforModel = beforModel;
		this.afterModel = afterModel;
		UpdateView(string.Empty, okString, cancelString, false);
		ItemViewUpdate();
	}

	private void ItemViewUpdate()
	{
		AvatarBeforePartsItmeSet();
		AvatarAfterPartsItmeSet();
		// Both hair grids are flagged and repositioned so they re-lay out after the thumbnails are
		// added.
		hairBeforGrid.repositionNow = true;
		hairAfterGrid.repositionNow = true;
		hairBeforGrid.Reposition();
		hairAfterGrid.Reposition();
	}

	private void AvatarBeforePartsItmeSet()
	{
		foreach (DNAPartImage item in beforItems)
		{
			AvatarPartsItmeSet(item, beforModel);
		}
		// Both setHair checks read the front hair first. If its trait is setHair, the back hair
		// parts are hidden; otherwise the front hair is hidden if the back trait is setHair. So
		// when both are setHair, only the back is hidden.
		var unbang = beforItems.Find(item => item.category == MstAvatarTrait.Category.FrontHair);
		var bang = beforItems.Find(item => item.category == MstAvatarTrait.Category.BackHair);
		var unbangData = beforModel.traits.FindByMstAvatarTraitCategory(MstAvatarTrait.Category.FrontHair, AvatarModel.Traits.Option.None);
		var bangData = beforModel.traits.FindByMstAvatarTraitCategory(MstAvatarTrait.Category.BackHair, AvatarModel.Traits.Option.None);
		if (unbangData.MstAvatarTrait.setHair)
		{
			bang.avatarParts.SetActive(false);
		}
		else if (bangData.MstAvatarTrait.setHair)
		{
			unbang.avatarParts.SetActive(false);
		}
	}

	private void AvatarPartsItmeSet(DNAPartImage item, AvatarModel avatarModel)
	{
		
		List<AvatarModel.Traits.Gene> geneList = avatarModel.traits.FindAllByTraitCategory(item.category);
		// Body genes are dropped. A RightEye gene colors the sub sprite and any other gene the
		// main sprite, so for eyes the left side is main and the right side is sub.
		geneList.RemoveAll(g => g.option == AvatarModel.Traits.Option.Body);
		for (int i = 0; i < geneList.Count; i++)
		{
			if (geneList[i].option == AvatarModel.Traits.Option.RightEye)
			{
				item.subColorView.color = geneList[i].MstAvatarTraitColor.Color;
			}
			else
			{
				item.mainColorView.color = geneList[i].MstAvatarTraitColor.Color;
			}
		}
		// Returns after setting the colors, so a female avatar's beard entry gets no thumbnail.
		if (item.category == MstAvatarTrait.Category.Beard && avatarModel.gender == AvatarModel.Gender.Female)
		{
			return;
		}
		// The thumbnail comes from the None gene, or from the LeftEye gene for eyes.
		AvatarModel.Traits.Option targetOption = AvatarModel.Traits.Option.None;
		
		if (item.category == MstAvatarTrait.Category.Eye)
		{
			targetOption = AvatarModel.Traits.Option.LeftEye;
		}
		
		var gene = geneList.Find((g) => g.option == targetOption);

		var trait = Util.InstantiateTo(item.genderView,
		                               SingletonBehaviour<SharedPrefab>.Instance.Find("ImageLoader"));
			
		// The gender is read from beforModel for both the before and the after lists.
		if (beforModel.gender == AvatarModel.Gender.Male)
		{
			trait.GetComponent<ImageLoader>().ImagePath = gene.MstAvatarTrait.ThumbnailMaleResourcePath;
		}
		else if (item.category != MstAvatarTrait.Category.Beard)
		{
			trait.GetComponent<ImageLoader>().ImagePath = gene.MstAvatarTrait.ThumbnailFeMaleResourcePath;
		}

		trait.GetComponent<ImageLoader>().Depth = itemDepth;
	}

	private void AvatarAfterPartsItmeSet()
	{
		foreach (AfterDNAPartImage item in afterItems)
		{
			AvatarPartsItmeSet(item, afterModel);
			// Compares each non-Body baseline gene of this category with the after gene of the
			// same category and option. When a category has several genes, each pass overwrites
			// changeMarker, so the last gene examined decides it.
			foreach (AvatarModel.Traits.Gene beforGene in beforModel.traits.Genes)
			{
				if (beforGene.option == AvatarModel.Traits.Option.Body)
				{
					continue;
				}
				if (beforGene.MstAvatarTrait.category != item.category)
				{
					continue;
				}
				AvatarModel.Traits.Gene afterGene = afterModel.traits.FindByMstAvatarTraitCategory(beforGene.MstAvatarTrait.category, beforGene.option);
				item.changeMarker.SetActive(afterGene.mstAvatarTraitId != beforGene.mstAvatarTraitId);
				if (beforGene.option == AvatarModel.Traits.Option.RightEye)
				{
					// The RightEye color change drives the sub marker, matching the sub color
					// sprite.
					item.changeSubColorMarker.SetActive(afterGene.mstAvatarTraitColorId != beforGene.mstAvatarTraitColorId);
				}
				else
				{

					item.changeMainColorMarker.SetActive(afterGene.mstAvatarTraitColorId != beforGene.mstAvatarTraitColorId);
				}
			}
		}
		var unbang = afterItems.Find(item => item.category == MstAvatarTrait.Category.FrontHair);
		var bang = afterItems.Find(item => item.category == MstAvatarTrait.Category.BackHair);
		var unbangData = afterModel.traits.FindByMstAvatarTraitCategory(MstAvatarTrait.Category.FrontHair, AvatarModel.Traits.Option.None);
		var bangData = afterModel.traits.FindByMstAvatarTraitCategory(MstAvatarTrait.Category.BackHair, AvatarModel.Traits.Option.None);
		if (unbangData.MstAvatarTrait.setHair)
		{
			bang.avatarParts.SetActive(false);
		}
		else if (bangData.MstAvatarTrait.setHair)
		{
			unbang.avatarParts.SetActive(false);
		}
	}

	/// <summary>
	/// onOK is not used here; completion goes through onUseCrystal instead.
	/// </summary>
	public override void OnOKButtonClicked()
	{
		if (onOK != null)
		{
			Debug.LogError("Invalid onOK delegate. Instead use onUseCrystal.");
		}

		// Buttons stay locked until the failure callback unlocks them, or until the wrapped action
		// built below is invoked.
		LockButtons();
		SingletonBehaviour<GameController>.Instance.TryConsumeCrystal(needCrystal, delegate(Action<int, Vector3> applyMethod)
		{
			if (onUseCrystal != null)
			{
				// The window closes only when this action runs, which DNAManipulate does from its
				// TraitManipulate callback.
				Action<int, Vector3> onAmountFixed = delegate(int amount, Vector3 pos)
				{
					applyMethod(amount, pos);
					UnlockButtons();
					SingletonBehaviour<SoundManager>.Instance.PlaySound(crystalUseSE);
					Close();
				};

				onUseCrystal(onAmountFixed);
			}
		}, delegate 
		{
			UnlockButtons();
		});
	}

	/// <summary>
	/// 閉じる
	/// </summary>
	public override void Close(bool animation = true)
	{
		base.Close(animation);
	}

	/// <summary>
	/// キャンセルボタンクリック
	/// </summary>
	public void CancelUseCrystal()
	{
		// Only unlocks the buttons and leaves the window open.
		UnlockButtons();
	}
}
