/*
 * Timed capacity popup for a storage facility. Open loads the user and inventory references on
 * first use and fills in the name, icon, counts and fill bar for the requested store type. It also
 * restarts a two-second countdown, and Update closes the popup when that countdown runs out. While
 * the popup is showing, PlusItems raises the held count and animates the label and bar. Close
 * resets the type to Hidden and the panel depth to 0.
 */
using UnityEngine;


public class FacilityReapUI : BaseUI{

	[SerializeField]
	private UIPanel uiMainPanel;

	public UIPanel UIMainPanel {
		get {
			return uiMainPanel;
		}
	}

	[SerializeField]
	private UILabel facilityNameLabel;

	[SerializeField]
	private UILabel capacityMaxNumLabel;

	[SerializeField]
	private UILabel capacityNumLabel;

	[SerializeField]
	private SliderAnimation capacityBar;

	[SerializeField]
	private Transform productionIcon;

	[SerializeField]
	private UISprite sprite;

	private UserModel user;
	private ItemCollection inventory;
	private CostumeCollection costumeInventory;

	[SerializeField]
	private GameObject apparelForeground;

	[SerializeField]
	private GameObject facilityUI;
	public Transform ProductionIcon {
		get {
			return productionIcon;
		}
	}

	private UISlider slider;

	private LabelCounterAnimation labelCounter;

	private int capacityMaxNum;

	private int capacityNum;

	private float showCounter;

	private float showDuration = 2f;

	private ItemStoreType currentUIType = ItemStoreType.Hidden;

	public void Open(ItemStoreType itemType)
	{
		Open();
		// Each Open restarts the countdown, even if the popup is already showing.
		showCounter = showDuration;

		// If any one reference is missing, all three are reloaded from the controllers.
		if( user == null || inventory == null || costumeInventory == null ) {
			FirstInitialize();
		}

		SetInitialization( itemType );

		// This is recorded after SetInitialization, so SetCapacityNum still compares against the
		// previous type.
		currentUIType = itemType;
	}

	public override void Close( bool animation )
	{
		currentUIType = ItemStoreType.Hidden;
		uiMainPanel.depth = 0;
		base.Close( animation );
	}

	private void Update()
	{
		if( showCounter > 0.0f ) {
			showCounter -= Time.deltaTime;
			// The close happens on the frame the counter goes below zero; for example, 0.3 left
			// with a 0.5 s frame gives -0.2.
			if( showCounter < 0.0f ) {
				Close( false );
			}
		}
	}

	private void FirstInitialize()
	{
		user = IngameController.Instance.User;
		inventory = SingletonBehaviour<GameController>.Instance.Items;
		costumeInventory = SingletonBehaviour<GameController>.Instance.CostumeInventory;
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public void SetInitialization( ItemStoreType itemType )
	{
		FacilityCollection facilities = SingletonBehaviour<GameController>.Instance.Facilities;

		switch (itemType)
		{
			case ItemStoreType.InBarn:
				sprite.gameObject.SetActive(true);
				facilityUI.SetActive(true);
				apparelForeground.SetActive(false);
				SetCapacityMaxNum( facilities.Barn.Capacity );
				SetCapacityNum( inventory.BarnCount(), itemType );

				facilityNameLabel.text = facilities.Barn.Mst.name;

				sprite.spriteName = "BarnIcon";
				break;
			case ItemStoreType.InSilo:
				sprite.gameObject.SetActive(true);
				facilityUI.SetActive(true);
				apparelForeground.SetActive(false);
				SetCapacityMaxNum( facilities.Silo.Capacity );
				SetCapacityNum( inventory.SiloCount(), itemType );

				facilityNameLabel.text = facilities.Silo.Mst.name;

				sprite.spriteName = "SiloIcon";
				break;
			case ItemStoreType.InCostumeCabin:
				sprite.gameObject.SetActive(true);
				facilityUI.SetActive(true);
				apparelForeground.SetActive(false);
				SetCapacityMaxNum( facilities.CostumeCabin.Capacity );
				SetCapacityNum( costumeInventory.Count, itemType );

				facilityNameLabel.text = facilities.CostumeCabin.Mst.name;

				sprite.spriteName = "ApparelIcon";
				break;
			// The apparel workshop shows only its foreground. The capacity fields keep their
			// earlier values, and the labels and bar below are set from them.
			case ItemStoreType.InApparelWorkshop:
				sprite.gameObject.SetActive(false);
				facilityUI.SetActive(false);
				apparelForeground.SetActive(true);
				break;

			// Any other store type uses the barn display.
			default:
				sprite.gameObject.SetActive(true);
				facilityUI.SetActive(true);
				apparelForeground.SetActive(false);
				SetCapacityMaxNum( facilities.Barn.Capacity );
				SetCapacityNum( inventory.BarnCount(), itemType );

				facilityNameLabel.text = facilities.Barn.Mst.name;

				sprite.spriteName = "BarnIcon";
				break;
			}

		capacityMaxNumLabel.text = capacityMaxNum.ToString();
		capacityNumLabel.text = capacityNum.ToString();

		// Fill ratio; for example, 30 held of a capacity of 50 gives 0.6.
		float value = (float)capacityNum / (float)capacityMaxNum;

		capacityBar.SetValue( value );
	}
	/// <summary>
	/// カウント開始
	/// </summary>
	private void SetUpdateProcess()
	{
		if( labelCounter == null ) {
			// Looked up once and then cached.
			labelCounter = capacityNumLabel.GetComponent<LabelCounterAnimation>();
		}
		labelCounter.StartCounterAnimation( capacityNum );

		// Same ratio as in SetInitialization, passed to the bar's gauge-up animation.
		float setSliderNum = (float)capacityNum / (float)capacityMaxNum;

		capacityBar.SetGageUp( setSliderNum, false );
	}

	/// <summary>
	/// 在庫があったら+
	/// </summary>
	public void PlusItems( int setPlusItemNum )
	{
		// For example, 30 held plus 5 gives 35, which is a ratio of 0.7 against a capacity of 50.
		capacityNum += setPlusItemNum;
		SetUpdateProcess();
	}

	/// <summary>
	/// アイテムの許容を上げる
	/// </summary>
	private void SetCapacityMaxNum( int itemLimit )
	{
		capacityMaxNum = itemLimit;
	}
	/// <summary>
	/// 今所持しているアイテムの数をセット
	/// </summary>
	private void SetCapacityNum(int itemCount, ItemStoreType storeType)
	{
		// Skipped when the popup already shows this store type, so counts added through PlusItems
		// are kept on reopening instead of being replaced with the inventory value.
		if( currentUIType != storeType ) {
			capacityNum = itemCount;
		}
	}
}
