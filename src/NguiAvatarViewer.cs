/*
 * Builds a layered 2D avatar from NGUI sprite widgets under a prefab that has a front rig and an
 * optional back rig. Each widget is filled with a texture taken from asset bundles. Initialize
 * attaches a UI2DSprite to each named bone child and fetches the AssetBundleLoader singleton, so
 * it must run before UpdateView. UpdateView restarts a coroutine that requests only the body, face
 * and costume parts that differ from the last fully loaded model. The coroutine counts every
 * applied or skipped sprite slot in loadCount and waits until the count reaches the total for the
 * current rig, then clones the model into oldAvatar as the baseline for the next comparison.
 */
using UnityEngine;
using System.Collections;
/// <summary>
/// プロフィール用
/// </summary>


public class NguiAvatarViewer:MonoBehaviour

{
	/// <summary>
	/// Set to Front at the start of every LoadAvatarParts call; nothing else in this class reads
	/// it.
	/// </summary>
	public AvatarModel.Resource.DisplayDirection display;

	public AvatarModel AvatarModel {
		get{return this.avatar;}
		set{this.avatar = value;}
	}

	private AvatarModel avatar;
	/// <summary>
	/// Baseline for change detection, cloned only when a load finishes. It is null before the first
	/// finished load and after a gender change, and in that case IsChangeCostume returns true.
	/// </summary>
	private AvatarModel oldAvatar;

	/// <summary>
	/// Front-rig body and face widgets. Initialize overwrites each of them with a newly added
	/// component, so inspector values do not survive it.
	/// </summary>
	[SerializeField]
	private UI2DSprite body;
	[SerializeField]
	private UI2DSprite armL;
	[SerializeField]
	private UI2DSprite armR;
	[SerializeField]
	private UI2DSprite LegL;
	[SerializeField]
	private UI2DSprite LegR;
	[SerializeField]
	private UI2DSprite head;
	[SerializeField]
	private UI2DSprite eyeL;
	[SerializeField]
	private UI2DSprite eyeR;
	[SerializeField]
	private UI2DSprite eyebrow;
	[SerializeField]
	private UI2DSprite mouth;
	[SerializeField]
	private UI2DSprite beard;
	[SerializeField]
	private UI2DSprite frontHair;
	[SerializeField]
	private UI2DSprite backHair;
	/// <summary>
	/// Back-rig widgets, assigned only when Initialize gets back = true. Otherwise they keep their
	/// prior value, and the totals in IsLoadEnd assume they are then null.
	/// </summary>
	[SerializeField]
	private UI2DSprite bbody;
	[SerializeField]
	private UI2DSprite barmL;
	[SerializeField]
	private UI2DSprite barmR;
	[SerializeField]
	private UI2DSprite bLegL;
	[SerializeField]
	private UI2DSprite bLegR;
	[SerializeField]
	private UI2DSprite bhead;
	[SerializeField]
	private UI2DSprite bbeard;
	[SerializeField]
	private UI2DSprite bfrontHair;
	[SerializeField]
	private UI2DSprite bbackHair;



	/// <summary>
	/// Front-rig costume widgets, always assigned by Initialize.
	/// </summary>
	[SerializeField]
	private UI2DSprite topsL;
	[SerializeField]
	private UI2DSprite topsR;
	[SerializeField]
	private UI2DSprite topsB;
	[SerializeField]
	private UI2DSprite topsC;
	[SerializeField]
	private UI2DSprite glass;
	[SerializeField]
	private UI2DSprite hat;
	[SerializeField]
	private UI2DSprite btmsL;
	[SerializeField]
	private UI2DSprite btmsR;
	[SerializeField]
	private UI2DSprite btmsC;
	[SerializeField]
	private UI2DSprite skirt;
	[SerializeField]
	private UI2DSprite hoodFF;
	[SerializeField]
	private UI2DSprite hoodBF;
	/// <summary>
	/// Back-rig costume widgets, assigned under the same back = true condition as the back body
	/// widgets.
	/// </summary>
	[SerializeField]
	private UI2DSprite btopsL;
	[SerializeField]
	private UI2DSprite btopsR;
	[SerializeField]
	private UI2DSprite btopsB;
	[SerializeField]
	private UI2DSprite btopsC;
	[SerializeField]
	private UI2DSprite bglass;
	[SerializeField]
	private UI2DSprite bhat;
	[SerializeField]
	private UI2DSprite bbtmsL;
	[SerializeField]
	private UI2DSprite bbtmsR;
	[SerializeField]
	private UI2DSprite bbtmsC;
	[SerializeField]
	private UI2DSprite bskirt;
	[SerializeField]
	private UI2DSprite hoodBB;

	private AssetBundleLoader loader;

	/// <summary>
	/// Chooses which total IsLoadEnd waits for: 45 slots with the back rig, 25 without.
	/// </summary>
	private bool displayBack;
	/// <summary>
	/// Count of sprite slots settled in the current run. SetSprite adds one for each texture it
	/// applies, and skipped or hidden parts add the number of slots they would have filled.
	/// LoadAvatarView resets it to zero at the start of each run.
	/// </summary>
	[SerializeField]
	private int loadCount;

	#region SerializeField メソッド
	/// <summary>
	/// Each path must exist under this object, because a null from FindChild makes the .gameObject
	/// access throw. back defaults to true, which builds both rigs.
	/// </summary>
	public void Initialize(bool back = true)
	{
		// The loader is only set here, so calling UpdateView without Initialize fails at the first
		// loader.Load.
		this.loader = SingletonBehaviour<AssetBundleLoader>.Instance;
		this.displayBack = back;
		this.body = this.gameObject.transform.FindChild("AvatarFront/Bone_root/Bone_body/b_0_body_000_00").gameObject.AddComponent<UI2DSprite>();
		this.armL = this.gameObject.transform.FindChild("AvatarFront/Bone_root/Bone_body/Bone_arm_L/b_0_arm_000_00_L").gameObject.AddComponent<UI2DSprite>();
		this.armR = this.gameObject.transform.FindChild("AvatarFront/Bone_root/Bone_body/Bone_arm_R/b_0_arm_000_00_R").gameObject.AddComponent<UI2DSprite>();
		this.LegL = this.gameObject.transform.FindChild("AvatarFront/Bone_root/Bone_hip/Bone_leg_L/b_0_leg_000_00_L").gameObject.AddComponent<UI2DSprite>();
		this.LegR = this.gameObject.transform.FindChild("AvatarFront/Bone_root/Bone_hip/Bone_leg_R/b_0_leg_000_00_R").gameObject.AddComponent<UI2DSprite>();
		this.head = this.gameObject.transform.FindChild("AvatarFront/Bone_root/Bone_body/Bone_head/b_0_head_000_00").gameObject.AddComponent<UI2DSprite>();
		this.eyeL = this.gameObject.transform.FindChild("AvatarFront/Bone_root/Bone_body/Bone_head/m_0_eye_000_00_L").gameObject.AddComponent<UI2DSprite>();
		this.eyeR = this.gameObject.transform.FindChild("AvatarFront/Bone_root/Bone_body/Bone_head/m_0_eye_000_00_R").gameObject.AddComponent<UI2DSprite>();
		this.eyebrow = this.gameObject.transform.FindChild("AvatarFront/Bone_root/Bone_body/Bone_head/m_0_eyebrow_000_00").gameObject.AddComponent<UI2DSprite>();
		this.mouth = this.gameObject.transform.FindChild("AvatarFront/Bone_root/Bone_body/Bone_head/m_0_mouth_000_00").gameObject.AddComponent<UI2DSprite>();
		this.beard = this.gameObject.transform.FindChild("AvatarFront/Bone_root/Bone_body/Bone_head/m_0_beard_000_00").gameObject.AddComponent<UI2DSprite>();
		this.frontHair = this.gameObject.transform.FindChild("AvatarFront/Bone_root/Bone_body/Bone_head/m_0_hair_000_00_F").gameObject.AddComponent<UI2DSprite>();
		this.backHair = this.gameObject.transform.FindChild("AvatarFront/Bone_root/Bone_body/Bone_head/m_0_hair_000_00_B").gameObject.AddComponent<UI2DSprite>();

		// The back rig is wired only on request; every later use of a back widget either goes
		// through SetSprite's null check or checks for null itself.
		if (displayBack) {
			this.bbody = this.gameObject.transform.FindChild ("AvatarBack/Bone_root/Bone_body/b_1_body_000_00").gameObject.AddComponent<UI2DSprite> ();
			this.barmL = this.gameObject.transform.FindChild ("AvatarBack/Bone_root/Bone_body/Bone_arm_L/b_1_arm_000_00_L").gameObject.AddComponent<UI2DSprite> ();
			this.barmR = this.gameObject.transform.FindChild ("AvatarBack/Bone_root/Bone_body/Bone_arm_R/b_1_arm_000_00_R").gameObject.AddComponent<UI2DSprite> ();
			this.bLegL = this.gameObject.transform.FindChild ("AvatarBack/Bone_root/Bone_hip/Bone_leg_L/b_1_leg_000_00_L").gameObject.AddComponent<UI2DSprite> ();
			this.bLegR = this.gameObject.transform.FindChild ("AvatarBack/Bone_root/Bone_hip/Bone_leg_R/b_1_leg_000_00_R").gameObject.AddComponent<UI2DSprite> ();
			this.bhead = this.gameObject.transform.FindChild ("AvatarBack/Bone_root/Bone_body/Bone_head/b_1_head_000_00").gameObject.AddComponent<UI2DSprite> ();
			this.bbeard = this.gameObject.transform.FindChild ("AvatarBack/Bone_root/Bone_body/Bone_head/m_1_beard_000_00").gameObject.AddComponent<UI2DSprite> ();
			this.bfrontHair = this.gameObject.transform.FindChild ("AvatarBack/Bone_root/Bone_body/Bone_head/m_1_hair_000_00_F").gameObject.AddComponent<UI2DSprite> ();
			this.bbackHair = this.gameObject.transform.FindChild ("AvatarBack/Bone_root/Bone_body/Bone_head/m_1_hair_000_00_B").gameObject.AddComponent<UI2DSprite> ();
		}
				
		this.topsL = this.gameObject.transform.FindChild("AvatarFront/Bone_root/Bone_body/Bone_arm_L/m_0_tops_000_00_L").gameObject.AddComponent<UI2DSprite>();
		this.topsR = this.gameObject.transform.FindChild("AvatarFront/Bone_root/Bone_body/Bone_arm_R/m_0_tops_000_00_R").gameObject.AddComponent<UI2DSprite>();
		this.topsB = this.gameObject.transform.FindChild("AvatarFront/Bone_root/Bone_body/m_0_tops_000_00_B").gameObject.AddComponent<UI2DSprite>();
		this.topsC = this.gameObject.transform.FindChild("AvatarFront/Bone_root/Bone_body/m_0_tops_000_00_C").gameObject.AddComponent<UI2DSprite>();
		this.glass = this.gameObject.transform.FindChild("AvatarFront/Bone_root/Bone_body/Bone_head/m_0_glass_000_00").gameObject.AddComponent<UI2DSprite>();
		this.hat = this.gameObject.transform.FindChild("AvatarFront/Bone_root/Bone_body/Bone_head/m_0_hat_000_00").gameObject.AddComponent<UI2DSprite>();
		this.btmsL = this.gameObject.transform.FindChild("AvatarFront/Bone_root/Bone_hip/Bone_leg_L/m_0_btms_000_00_L").gameObject.AddComponent<UI2DSprite>();
		this.btmsR = this.gameObject.transform.FindChild("AvatarFront/Bone_root/Bone_hip/Bone_leg_R/m_0_btms_000_00_R").gameObject.AddComponent<UI2DSprite>();
		this.btmsC = this.gameObject.transform.FindChild("AvatarFront/Bone_root/Bone_hip/m_0_btms_000_00_C").gameObject.AddComponent<UI2DSprite>();
		this.skirt = this.gameObject.transform.FindChild("AvatarFront/Bone_root/Bone_hip/m_0_skirt_000_00").gameObject.AddComponent<UI2DSprite>();
		this.hoodFF = this.gameObject.transform.FindChild("AvatarFront/Bone_root/Bone_body/Bone_head/m_0_hood_000_00_F").gameObject.AddComponent<UI2DSprite>();
		this.hoodBF = this.gameObject.transform.FindChild("AvatarFront/Bone_root/Bone_body/Bone_head/m_0_hood_000_00_B").gameObject.AddComponent<UI2DSprite>();
		if (displayBack) {
			this.btopsL = this.gameObject.transform.FindChild ("AvatarBack/Bone_root/Bone_body/Bone_arm_L/m_1_tops_000_00_L").gameObject.AddComponent<UI2DSprite> ();
			this.btopsR = this.gameObject.transform.FindChild ("AvatarBack/Bone_root/Bone_body/Bone_arm_R/m_1_tops_000_00_R").gameObject.AddComponent<UI2DSprite> ();
			this.btopsB = this.gameObject.transform.FindChild ("AvatarBack/Bone_root/Bone_body/m_1_tops_000_00_B").gameObject.AddComponent<UI2DSprite> ();
			this.btopsC = this.gameObject.transform.FindChild ("AvatarBack/Bone_root/Bone_body/m_1_tops_000_00_C").gameObject.AddComponent<UI2DSprite> ();
			this.bglass = this.gameObject.transform.FindChild ("AvatarBack/Bone_root/Bone_body/Bone_head/m_1_glass_000_00").gameObject.AddComponent<UI2DSprite> ();
			this.bhat = this.gameObject.transform.FindChild ("AvatarBack/Bone_root/Bone_body/Bone_head/m_1_hat_000_00").gameObject.AddComponent<UI2DSprite> ();
			this.bbtmsL = this.gameObject.transform.FindChild ("AvatarBack/Bone_root/Bone_hip/Bone_leg_L/m_1_btms_000_00_L").gameObject.AddComponent<UI2DSprite> ();
			this.bbtmsR = this.gameObject.transform.FindChild ("AvatarBack/Bone_root/Bone_hip/Bone_leg_R/m_1_btms_000_00_R").gameObject.AddComponent<UI2DSprite> ();
			this.bbtmsC = this.gameObject.transform.FindChild ("AvatarBack/Bone_root/Bone_hip/m_1_btms_000_00_C").gameObject.AddComponent<UI2DSprite> ();
			this.bskirt = this.gameObject.transform.FindChild ("AvatarBack/Bone_root/Bone_hip/m_1_skirt_000_00").gameObject.AddComponent<UI2DSprite> ();
			this.hoodBB = this.gameObject.transform.FindChild ("AvatarBack/Bone_root/Bone_body/Bone_head/m_1_hood_000_00_B").gameObject.AddComponent<UI2DSprite> ();
		}
	}
	#endregion

	#region
	// パーツ更新メソッド
	public void UpdateView(AvatarModel model = null)
	{
		// Passing null keeps the current model, which redraws the same avatar and reloads only
		// what differs from the baseline.
		if (model != null) {
			this.avatar = model;
		}
		// A gender change drops the baseline, so IsChangeCostume reports a change and
		// IsChangedPart receives null as the previous model.
		if (this.oldAvatar != null) {
			if (this.oldAvatar.gender != this.avatar.gender) {
				this.oldAvatar = null;
			}
		}
		// Both calls use the string overload, because StopCoroutine(string) only stops coroutines
		// started by name. A restart therefore cancels any run still waiting.
		StopCoroutine ("LoadAvatarView");
		StartCoroutine ("LoadAvatarView");
	}
	//アバター生成メソッド
	private IEnumerator LoadAvatarView()
	{
		// Waiting one frame first means several UpdateView calls in the same frame stop each other
		// before any load is requested, so only the last one loads.
		yield return null;
		loadCount = 0;
		//前回と同じ物はテクスチャーを使い回す
		LoadAvatarParts();
		LoadCostume();
		// Polled once per frame while loader callbacks raise loadCount. If an expected texture
		// never arrives or comes back null, the count stays short and this loop keeps waiting.
		while (!IsLoadEnd()) {
			yield return null;
		}
		// The snapshot is taken only on completion. A run stopped midway leaves the previous
		// baseline in place, so the next run compares against the last finished view.
		this.oldAvatar = this.avatar.Clone();
		Debug.Log ("viewer load end");
	}

	//アバターのパーツを読み込む
	private void LoadAvatarParts()
	{
		// For each trait category the method either requests that category's bundle or, when
		// IsChangedPart reports no change, adds the slots it would have filled. Every category
		// therefore contributes a fixed share to loadCount.
		this.display = AvatarModel.Resource.DisplayDirection.Front;
		// Face covers two bundles: body and limbs (5 front plus 5 back) and head (1 plus 1). That
		// makes 12 slots, the same figure the skip branch adds.
		if (this.avatar.traits.IsChangedPart(this.oldAvatar, MstAvatarTrait.Category.Face)) {
			BindAssetPath baseBindAssetPath = this.avatar.resource.BaseBindAssetPath ();
			// The callback may run later than this method returns. Each SetSprite inside it counts
			// one slot only if both the widget and the texture exist.
			this.loader.Load<BindAsset> (baseBindAssetPath.assetPath, (bindAsset) => {
				this.SetSprite (this.body, bindAsset.Get (baseBindAssetPath.partsPathList ["b_0_body_000_00"]) as Texture2D);
				this.SetSprite (this.bbody, bindAsset.Get (baseBindAssetPath.partsPathList ["b_1_body_000_00"]) as Texture2D);
				this.SetSprite (this.armL, bindAsset.Get (baseBindAssetPath.partsPathList ["b_0_arm_000_00_L"]) as Texture2D);
				this.SetSprite (this.barmL, bindAsset.Get (baseBindAssetPath.partsPathList ["b_1_arm_000_00_L"]) as Texture2D);
				this.SetSprite (this.armR, bindAsset.Get (baseBindAssetPath.partsPathList ["b_0_arm_000_00_R"]) as Texture2D);
				this.SetSprite (this.barmR, bindAsset.Get (baseBindAssetPath.partsPathList ["b_1_arm_000_00_R"]) as Texture2D);
				this.SetSprite (this.LegL, bindAsset.Get (baseBindAssetPath.partsPathList ["b_0_leg_000_00_L"]) as Texture2D);
				this.SetSprite (this.bLegL, bindAsset.Get (baseBindAssetPath.partsPathList ["b_1_leg_000_00_L"]) as Texture2D);
				this.SetSprite (this.LegR, bindAsset.Get (baseBindAssetPath.partsPathList ["b_0_leg_000_00_R"]) as Texture2D);
				this.SetSprite (this.bLegR, bindAsset.Get (baseBindAssetPath.partsPathList ["b_1_leg_000_00_R"]) as Texture2D);
			});
			BindAssetPath headBindAssetPath = this.avatar.resource.HeadBindAssetPath ();
			this.loader.Load<BindAsset> (headBindAssetPath.assetPath, (bindAsset) => {
				this.SetSprite (this.head, bindAsset.Get (headBindAssetPath.partsPathList ["b_0_head_000_00"]) as Texture2D);
				this.SetSprite (this.bhead, bindAsset.Get (headBindAssetPath.partsPathList ["b_1_head_000_00"]) as Texture2D);
			});
		} else {
			loadCount += 12;
		}

		// Eyes come from two separate bundles, one slot each, with no back-rig counterpart.
		if (this.avatar.traits.IsChangedPart(this.oldAvatar, MstAvatarTrait.Category.Eye)) {
			BindAssetPath eyeLBindAssetPath = this.avatar.resource.EyeLBindAssetPath ();
			this.loader.Load<BindAsset> (eyeLBindAssetPath.assetPath, (bindAsset) => {
				this.SetSprite (this.eyeL, bindAsset.Get (eyeLBindAssetPath.partsPathList ["m_0_eye_000_00_L"]) as Texture2D);
			});
			BindAssetPath eyeRBindAssetPath = this.avatar.resource.EyeRBindAssetPath ();
			this.loader.Load<BindAsset> (eyeRBindAssetPath.assetPath, (bindAsset) => {
				this.SetSprite (this.eyeR, bindAsset.Get (eyeRBindAssetPath.partsPathList ["m_0_eye_000_00_R"]) as Texture2D);
			});
		} else {
			loadCount += 2;
		}


		// Eyebrow and mouth exist only on the front rig, so each accounts for a single slot.
		if (this.avatar.traits.IsChangedPart(this.oldAvatar, MstAvatarTrait.Category.EyeBrow)) {
			BindAssetPath eyebrowBindAssetPath = this.avatar.resource.EyebrowAssetPath ();
			this.loader.Load<BindAsset> (eyebrowBindAssetPath.assetPath, (bindAsset) => {
				this.SetSprite (this.eyebrow, bindAsset.Get (eyebrowBindAssetPath.partsPathList ["m_0_eyebrow_000_00"]) as Texture2D);
			});
		} else {
			loadCount ++;
		}

		if (this.avatar.traits.IsChangedPart(this.oldAvatar, MstAvatarTrait.Category.Mouth)) {
			BindAssetPath mouthBindAssetPath = this.avatar.resource.MouthAssetPath ();
			this.loader.Load<BindAsset> (mouthBindAssetPath.assetPath, (bindAsset) => {
				this.SetSprite (this.mouth, bindAsset.Get (mouthBindAssetPath.partsPathList ["m_0_mouth_000_00"]) as Texture2D);
			});
		} else {
			loadCount ++;
		}

		// The beard is loaded only for male models. Otherwise the front beard sprite is cleared
		// and both of its slots are counted as settled.
		if (this.avatar.IsMale) 
		{
			if (this.avatar.traits.IsChangedPart (this.oldAvatar, MstAvatarTrait.Category.Beard)) {
				BindAssetPath beardBindAssetPath = this.avatar.resource.BeardBindAssetPath ();
				this.loader.Load<BindAsset> (beardBindAssetPath.assetPath, (bindAsset) => {
					this.SetSprite (this.beard, bindAsset.Get (beardBindAssetPath.partsPathList ["m_0_beard_000_00"]) as Texture2D);
					this.SetSprite (this.bbeard, bindAsset.Get (beardBindAssetPath.partsPathList ["m_1_beard_000_00"]) as Texture2D);
				});
			} else {
				loadCount += 2;
			}
		} else {
			this.beard.sprite2D = null;
			loadCount += 2;
		}

		// Front hair and back hair each fill one front and one back widget, so two slots apiece.
		if (this.avatar.traits.IsChangedPart(this.oldAvatar, MstAvatarTrait.Category.FrontHair)) {
			BindAssetPath frontHairBindAssetPath = this.avatar.resource.FrontHairBindAssetPath ();
			this.loader.Load<BindAsset> (frontHairBindAssetPath.assetPath, (bindAsset) => {
				this.SetSprite (this.frontHair, bindAsset.Get (frontHairBindAssetPath.partsPathList ["m_0_hair_000_00_F"]) as Texture2D);
				this.SetSprite (this.bfrontHair, bindAsset.Get (frontHairBindAssetPath.partsPathList ["m_1_hair_000_00_F"]) as Texture2D);
			});
		} else {
			loadCount += 2;
		}

		if (this.avatar.traits.IsChangedPart(this.oldAvatar, MstAvatarTrait.Category.BackHair)) {
			BindAssetPath backHairBindAssetPath = this.avatar.resource.BackHairBindAssetPath ();
			this.loader.Load<BindAsset> (backHairBindAssetPath.assetPath, (bindAsset) => {
				this.SetSprite (this.backHair, bindAsset.Get (backHairBindAssetPath.partsPathList ["m_0_hair_000_00_B"]) as Texture2D);
				this.SetSprite (this.bbackHair, bindAsset.Get (backHairBindAssetPath.partsPathList ["m_1_hair_000_00_B"]) as Texture2D);
			});
		} else {
			loadCount += 2;
		}

	}

	//アバター着せ替えパーツを読み込む
	private void LoadCostume()
	{
		// The costume master is read before the request, so the callback uses the costume current
		// at request time.
		MstCostume mc = this.avatar.costume.MstCostume;
		// The costume is reloaded only when there is no baseline or when either the costume id or
		// the color id differs.
		if(this.IsChangeCostume()){
			BindAssetPath bindAssetPath = this.avatar.resource.CostumeBindAssetPath ();
			this.loader.Load<BindAsset> (bindAssetPath.assetPath, (bindAsset) => {

				// Each index of mc.display drives one slot pair: 0 hat, 1 glasses, 2 to 5 tops
				// L/R/C/B, 6 to 8 bottoms L/R/C, 9 skirt, 10 hood. An entry whose string form is
				// "1" shows the pair; anything else clears it and counts both slots as settled.
				if (mc.display [0].ToString() == "1") 
				{
					this.SetSprite (this.hat, bindAsset.Get (bindAssetPath.partsPathList ["m_0_hat_000_00"]) as Texture2D);
					this.SetSprite (this.bhat, bindAsset.Get (bindAssetPath.partsPathList ["m_1_hat_000_00"]) as Texture2D);
				} 
				else 
				{
					this.hat.sprite2D = null;
					// The back widget is null-checked because the back rig may not have been
					// built.
					if (this.bhat != null) this.bhat.sprite2D = null;
					loadCount += 2;
				}

				if (mc.display [1].ToString() == "1") 
				{
					this.SetSprite (this.glass, bindAsset.Get (bindAssetPath.partsPathList ["m_0_glass_000_00"]) as Texture2D);
					this.SetSprite (this.bglass, bindAsset.Get (bindAssetPath.partsPathList ["m_1_glass_000_00"]) as Texture2D);
				} 
				else 
				{
					this.glass.sprite2D = null;
					if (this.bglass != null) this.bglass.sprite2D = null;
					loadCount += 2;
				}

				if (mc.display [2].ToString () == "1")
				{
					this.SetSprite (this.topsL, bindAsset.Get (bindAssetPath.partsPathList ["m_0_tops_000_00_L"]) as Texture2D);
					this.SetSprite (this.btopsL, bindAsset.Get (bindAssetPath.partsPathList ["m_1_tops_000_00_L"]) as Texture2D);
				} 
				else 
				{
					this.topsL.sprite2D = null;
					if (this.btopsL != null) this.btopsL.sprite2D = null;
					loadCount += 2;
				}

				if (mc.display [3].ToString () == "1") 
				{
					this.SetSprite (this.topsR, bindAsset.Get (bindAssetPath.partsPathList ["m_0_tops_000_00_R"]) as Texture2D);
					this.SetSprite (this.btopsR, bindAsset.Get (bindAssetPath.partsPathList ["m_1_tops_000_00_R"]) as Texture2D);
				} 
				else 
				{
					this.topsR.sprite2D = null;
					if (this.btopsR != null) this.btopsR.sprite2D = null;
					loadCount += 2;
				}

				if (mc.display [4].ToString () == "1") 
				{
					this.SetSprite (this.topsC, bindAsset.Get (bindAssetPath.partsPathList ["m_0_tops_000_00_C"]) as Texture2D);
					this.SetSprite (this.btopsC, bindAsset.Get (bindAssetPath.partsPathList ["m_1_tops_000_00_C"]) as Texture2D);
				} 
				else 
				{
					this.topsC.sprite2D = null;
					if (this.btopsC != null) this.btopsC.sprite2D = null;
					loadCount += 2;
				}

				if (mc.display [5].ToString () == "1") 
				{
					this.SetSprite (this.topsB, bindAsset.Get (bindAssetPath.partsPathList ["m_0_tops_000_00_B"]) as Texture2D);
					this.SetSprite (this.btopsB, bindAsset.Get (bindAssetPath.partsPathList ["m_1_tops_000_00_B"]) as Texture2D);
				} 
				else 
				{
					this.topsB.sprite2D = null;
					if (this.btopsB != null) this.btopsB.sprite2D = null;
					loadCount += 2;
				}

				if (mc.display [6].ToString () == "1") 
				{
					this.SetSprite (this.btmsL, bindAsset.Get (bindAssetPath.partsPathList ["m_0_btms_000_00_L"]) as Texture2D);
					this.SetSprite (this.bbtmsL, bindAsset.Get (bindAssetPath.partsPathList ["m_1_btms_000_00_L"]) as Texture2D);
				} 
				else 
				{
					this.btmsL.sprite2D = null;
					if (this.bbtmsL != null) this.bbtmsL.sprite2D = null;
					loadCount += 2;
				}

				if (mc.display [7].ToString () == "1") 
				{
					this.SetSprite (this.btmsR, bindAsset.Get (bindAssetPath.partsPathList ["m_0_btms_000_00_R"]) as Texture2D);
					this.SetSprite (this.bbtmsR, bindAsset.Get (bindAssetPath.partsPathList ["m_1_btms_000_00_R"]) as Texture2D);
				} 
				else 
				{
					this.btmsR.sprite2D = null;
					if (this.bbtmsR != null) this.bbtmsR.sprite2D = null;
					loadCount += 2;
				}

				if (mc.display [8].ToString () == "1") 
				{
					this.SetSprite (this.btmsC, bindAsset.Get (bindAssetPath.partsPathList ["m_0_btms_000_00_C"]) as Texture2D);
					this.SetSprite (this.bbtmsC, bindAsset.Get (bindAssetPath.partsPathList ["m_1_btms_000_00_C"]) as Texture2D);
				} 
				else 
				{
					this.btmsC.sprite2D = null;
					if (this.bbtmsC != null) this.bbtmsC.sprite2D = null;
					loadCount += 2;
				}

				if (mc.display [9].ToString () == "1") 
				{
					this.SetSprite (this.skirt, bindAsset.Get (bindAssetPath.partsPathList ["m_0_skirt_000_00"]) as Texture2D);
					this.SetSprite (this.bskirt, bindAsset.Get (bindAssetPath.partsPathList ["m_1_skirt_000_00"]) as Texture2D);
				} 
				else
				{
					this.skirt.sprite2D = null;
					if (this.bskirt != null) this.bskirt.sprite2D = null;
					loadCount += 2;
				}

				// The hood uses three widgets, two front and one back. It hides the hair by
				// disabling those widgets instead of clearing them, so the hair reappears without
				// a reload when the hood is turned off.
				if (mc.display [10].ToString () == "1") 
				{
					this.SetSprite (this.hoodFF, bindAsset.Get (bindAssetPath.partsPathList ["m_0_hood_000_00_F"]) as Texture2D);
					this.SetSprite (this.hoodBF, bindAsset.Get (bindAssetPath.partsPathList ["m_0_hood_000_00_B"]) as Texture2D);
					this.SetSprite (this.hoodBB, bindAsset.Get (bindAssetPath.partsPathList ["m_1_hood_000_00_B"]) as Texture2D);
					this.frontHair.enabled = false;
					this.backHair.enabled = false;
					if (this.bfrontHair != null) this.bfrontHair.enabled = false;
					if (this.bbackHair != null) this.bbackHair.enabled = false;
				} 
				else 
				{
					this.hoodFF.sprite2D = null;
					this.hoodBF.sprite2D = null;
					if (this.hoodBB != null) this.hoodBB.sprite2D = null;
					this.frontHair.enabled = true;
					this.backHair.enabled = true;
					if (this.bfrontHair != null) {
						this.bfrontHair.enabled = true;
					}
					if (this.bbackHair != null) {
						this.bbackHair.enabled = true;
					}
					// Three slots are counted, matching the three hood widgets the other branch
					// would have filled.
					loadCount += 3;
				}
			});
		}
		else{
			// 23 is the whole costume share: 10 pairs at 2 slots each, plus 3 for the hood.
			loadCount += 23;
		}
	}
	#endregion

	#region private メソッド

	// スプライトを設定する
	private void SetSprite(UI2DSprite sprite, Texture2D setTexture, int depth = 1)
	{
		// Nothing is counted when the widget is missing, which happens for back widgets without a
		// back rig, or when the texture is null.
		if (sprite != null && setTexture != null) {
			loadCount ++;
			// The sprite covers the full texture with a Vector2.zero pivot, which is its
			// bottom-left corner.
			sprite.sprite2D = Sprite.Create (setTexture, new Rect (0, 0, setTexture.width, setTexture.height), Vector2.zero);
			sprite.depth = this.ConversionFromZtoDepth (sprite);
			this.SetDimensions (sprite);
		}
	}

	//こっちでアスペクト比を設定させる
	private void SetDimensions(UI2DSprite sprite)
	{
		if (sprite.sprite2D != null) {
			// Sizes the widget to the sprite rect in pixels, so a 128×256 texture gives a 128×256
			// widget and keeps its aspect ratio.
			sprite.SetDimensions ((int)sprite.sprite2D.rect.size.x, (int)sprite.sprite2D.rect.size.y);
		}
	}

	//アバターの着せ替えパーツを変更するかどうか
	private bool IsChangeCostume()
	{
		// With no baseline the costume always loads.
		if (this.oldAvatar == null) {
			return true;
		}
		// A color change alone is enough to trigger a reload, even when the costume id is the
		// same.
		return (this.oldAvatar.costume.mstCostumeId != this.avatar.costume.mstCostumeId) || !(this.oldAvatar.costume.mstCostumeColorId == this.avatar.costume.mstCostumeColorId);
	}

	//全画像のロードが終了したかどうか
	private bool IsLoadEnd()
	{
		//裏表示が表示と違うときは45番まで裏表示が同じときは裏面を表示するパーツがないため25番まで
		if ((displayBack && loadCount >= 45) || (!displayBack && loadCount >= 25)) {
			// With the back rig, 45 = 22 part slots (12 face, 2 eyes, 1 eyebrow, 1 mouth, 2 beard,
			// 4 hair) plus 23 costume slots. Without it, 25 = 13 front part slots plus 12 front
			// costume slots (10 pairs, 2 hood). The check is >= because skip branches add the full
			// front-and-back count.
			return true;
		} else {
			return false;
		}
	}

	//sprite.Zの大きさからDepthを計算する
	private int ConversionFromZtoDepth(UI2DSprite sprite)
	{
		// The depth is derived from the local z: z = -0.05 gives 5, and z = -0.123 gives 12 after
		// truncation. Widgets placed at a more negative z therefore get a higher NGUI depth and
		// draw on top.
		return (int)(sprite.transform.localPosition.z * -100);
	}
	#endregion
}
