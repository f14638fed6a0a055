/*
 * Represents one costume color in the workshop's color grid, which the player drags onto a
 * production stock to start making it. Initialize builds a costume model from the costume and
 * color ids, looks up the recipe, loads the thumbnail asynchronously and grays the icon when
 * workers lack the skill. It also wires the drag component on the same object to this item's
 * handlers. Drag start and release are forwarded to the dialog's callbacks. A release over a
 * CostumeStock also requests production with this recipe and color.
 */
using UnityEngine;

public class ApparelWorkshopItem : MonoBehaviour {


	#region model
	MstItemRecipe recipe;
	CostumeModel costume;
	#endregion

	#region  view
	[SerializeField] GameObject amountLabel;
	[SerializeField] UIDragDropItem drag;
	[SerializeField] UI2DSprite itemIcon;

	ProduceCostumeContent content; 

	[SerializeField]
	UIDragScrollView dragScrollView;

	System.Action<ApparelWorkshopItem> callbackDragDropStart;
	System.Action<ApparelWorkshopItem,GameObject> callbackDragDropRelease;
	System.Action<MstItemRecipe,int> callbackStartProduce;
	public System.Action<GameObject> onPressed;
	#endregion

	public MstItemRecipe Recipe
	{
		get {
			return recipe;
		}
	}

	public System.Action<ApparelWorkshopItem> CallbackDragDropStart
	{
		get {
			return callbackDragDropStart;
		}
		set {
			callbackDragDropStart = value;
		}
	}
	public System.Action<ApparelWorkshopItem,GameObject> CallbackDragDropRelease
	{
		get {
			return callbackDragDropRelease;
		}
		set {
			callbackDragDropRelease = value;
		}
	}

	public System.Action<MstItemRecipe,int> CallbackStartProduce
	{
		get {
			return callbackStartProduce;
		}
		set {
			callbackStartProduce = value;
		}
	}

	#region sound
	[SerializeField]
	string graspSE = "se_common_grasp";

	#endregion
	/// <summary>
	/// 服意匠で生成される初期アイテム
	/// </summary>
	/// <param name="mst">Mst.</param>
	/// <param name="amount">Amount.</param>
	/// <param name="facility">Facility.</param>
	public void Initialize(MstCostume mst,int mstColorId,int amount,FacilityBase facility)
	{
		// Only the costume and color ids are set. They are enough for the thumbnail path and for
		// the produce callback.
		costume = new CostumeModel();
		costume.mstCostumeId = mst.id;
		costume.mstCostumeColorId = mstColorId;

		recipe = MstItemRecipe.FindByMstCostumeID(mst.id);

		//所持数
		amountLabel.GetComponent<UILabel>().text = amount.ToString();
		//ドラッグ処理のコンポーネントを用意
		InitializeProduceCostumeContent();
		//画像ロード
		SingletonBehaviour<AssetManager>.Instance.Get<Sprite>(costume.ThumbnailPath(true),
		 	s=>{
				// The icon is checked because the load can finish after this object has been
				// destroyed.
				if(s != null && itemIcon != null) itemIcon.sprite2D = s;
			});
		//表示順
		itemIcon.depth = 300;
		//スキルが足りない場合はグレー表示
		var enabled = recipe.isSkillOk(AvatarManager.Instance.Workers);
		if(!enabled){
			itemIcon.color = Color.gray;
		}
	}
	/// <summary>
	/// ProduceCostumeContentコンポーネントを用意する
	/// ドラッグ開始・リリースのコールバックを設定する
	/// </summary>
	void InitializeProduceCostumeContent ()
	{
		// Requires a ProduceCostumeContent on the same GameObject, otherwise the next line throws.
		content = gameObject.GetComponent<ProduceCostumeContent>();
		content.CallbackDragDropStart = OnDragDropStart;
		content.CallbackDragDropRelease = OnDragDropRelease;
	}

	void OnDragDropStart ()
	{
		//SE
		SoundManager.Instance.PlaySound(graspSE);

		//上下スクロールできてしまう。
		dragScrollView.enabled = false;

		if(callbackDragDropStart != null)
			CallbackDragDropStart(this);
	}
	void OnDragDropRelease (GameObject surface)
	{
		// Scrolling is re-enabled first, so the list scrolls again even when the drop is rejected
		// below.
		dragScrollView.enabled = true;

		if(callbackDragDropRelease != null)
			CallbackDragDropRelease(this,surface);

		// The release callback always runs first. Production is requested only when the drop
		// surface carries a CostumeStock, and the target stock itself is not passed on.
		if(callbackStartProduce != null)
		{
			if(surface == null)
			{
				Debug.Log("collider none.");
				return;
			}

			var surfaceComponent = surface.GetComponent<CostumeStock>();
			if(surfaceComponent == null)
			{
				Debug.Log("not surface 'CostumeStock'");
				return;
			}

			CallbackStartProduce(recipe,costume.mstCostumeColorId);
		}
	}

	void OnPress (bool isPressed)
	{
		if(isPressed)
		{
			if(onPressed != null) onPressed(this.gameObject);
		}else{
			if(onPressed != null) onPressed(null);
		}
	}

	public void SetRequireAmountLabel (int haveAmount,int requireAmount)
	{
		//必要個数，持ってるかどうか文字の色
		var amountLabel = this.amountLabel.GetComponent<UILabel>();
		// For example, 1 held and 3 required gives red text reading 1/3, where [-] ends the color
		// before the slash.
		var textColor = haveAmount >= requireAmount ? Color.white : Color.red;
		var colorBBCode = Util.GetColorBBCode(textColor);
		//所持数/必要数
		amountLabel.text = colorBBCode + haveAmount + "[-]/" + requireAmount;
	}


	public void Release ()
	{
		// Stops an active drag from outside this item, such as when the dialog closes.
		if(content != null) content.StopDragging();
	}
}
