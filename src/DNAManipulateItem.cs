/*
 * Shows one avatar trait as a selectable list entry, with separate male and female thumbnails.
 * Start loads both thumbnails through ImageLoader instances placed under maleView and femaleView,
 * using resource paths from the trait master that the Gene looks up by id. A static Gender flag
 * shared by all items decides which of the two views is visible. FixedUpdate polls that flag and
 * swaps the views when it changes, and CheckSelect and UpdateView reapply it together with the
 * selection marker.
 */
using UnityEngine;

/// <summary>
/// DNA操作アイテムの表示コンポーネント
/// </summary>
public class DNAManipulateItem : MonoBehaviour {


	/// <summary>
	/// Gender value last applied by FixedUpdate. It starts false, so while Gender is true the first
	/// FixedUpdate reapplies the same views and records the value.
	/// </summary>
	bool oldGender;
	// ベースマスターデータ
	[SerializeField]private MstAvatarTrait           mstTrait;
	public MstAvatarTrait MstAvatarTrait { get { return this.mstTrait; }	set { mstTrait = value; } }  // アイテム座を知ることを考えたらここで初期化せず外で行うべき
	
	/// <summary>
	/// Static, so one value is shared by every item; a change made anywhere reaches each active
	/// item through its next FixedUpdate.
	/// </summary>
	[SerializeField]
	private static bool gender = true;
	public static bool Gender {
		get { return DNAManipulateItem.gender; }
		set { DNAManipulateItem.gender = value; }
	}
	[SerializeField]private MstAvatarTraitColor          mstTraitColor;
	public MstAvatarTraitColor MstAvatarTraitColor { get { return this.mstTraitColor; }	set { mstTraitColor = value; } }  // アイテム座を知ることを考えたらここで初期化せず外で行うべき
	// ステータス関係
	[SerializeField]private int tabIndex;               // TabIndex（AvatarDNA.Category）の何番目か
	public int TabIndex{
		get{return this.tabIndex;}
		set{tabIndex = value;}
	}
	
	[SerializeField]private bool selected;              // 選択されているか
	public bool Selected{
		get { return this.selected; }
		set { selected = value; }
	}
	// 部品
	[SerializeField]private GameObject maleView;
	[SerializeField]private GameObject femaleView;
	[SerializeField]private GameObject checkedView;
	
	/// <summary>
	/// アイテムのStart
	/// </summary>
	void Start() {
		
		// The Gene is built only to look up the trait's thumbnail paths from the ids.
		AvatarModel.Traits.Gene td = new AvatarModel.Traits.Gene ();

		td.mstAvatarTraitId = this.mstTrait.id;
		td.mstAvatarTraitColorId = this.mstTraitColor.id;

		// An ImageLoader is placed under each view, so both thumbnails load up front and a gender
		// switch only toggles visibility.
		GameObject maleThumbnail = Util.InstantiateTo(this.maleView, SingletonBehaviour<SharedPrefab>.Instance.Find("ImageLoader"));
		GameObject femaleThumbnail = Util.InstantiateTo(this.femaleView, SingletonBehaviour<SharedPrefab>.Instance.Find("ImageLoader"));

		maleThumbnail.GetComponent<ImageLoader>().ImagePath = td.MstAvatarTrait.ThumbnailMaleResourcePath;
		femaleThumbnail.GetComponent<ImageLoader>().ImagePath = td.MstAvatarTrait.ThumbnailFeMaleResourcePath;
		
		maleThumbnail.GetComponent<ImageLoader>().Depth = 0;
		femaleThumbnail.GetComponent<ImageLoader>().Depth = 0;
		
		maleView.gameObject.SetActive (gender);
		femaleView.gameObject.SetActive (!gender);
	}
	
	void FixedUpdate()
	{
		if(this.oldGender != gender)
		{
			maleView.gameObject.SetActive (gender);
			femaleView.gameObject.SetActive (!gender);
			
			this.oldGender = gender;
		}
	}
	
	/// <summary>
	/// アイテムボタンの処理
	/// </summary>
	public void OnItemButton() {
	}
	
	/// <summary>
	/// 選択されているか返す
	/// </summary>
	public void CheckSelect(bool s) 
	{
		this.selected = s;
		this.UpdateView();
	}
	
	
	// 表示の更新
	public void UpdateView() 
	{
		maleView.gameObject.SetActive (gender);
		femaleView.gameObject.SetActive (!gender);
		this.checkedView.SetActive(this.selected);
		// Expects a child named Background, which is hidden while the entry is selected.
		this.transform.FindChild ("Background").gameObject.SetActive (!this.selected);
	}
}
