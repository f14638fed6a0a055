/*
 * Drives one selectable item cell. It feeds an ItemModel to the InventoryItem on the same object
 * and tints the icon by availability. On tap it turns on its own selection cursor and reports
 * itself through onTap; turning the cursor off is left to SetActiveSelectCursor.
 */
using UnityEngine;

using Item = MstMarriageAidItem;

public class UseAvatarPowerUpItem : MonoBehaviour {
    [SerializeField]
	private GameObject selectCursor;
	private InventoryItem inventoryItem = null;
	public System.Action<UseAvatarPowerUpItem> onTap;
	[SerializeField]
	private UnityEngine.Vector3 fixingInventoryItemPos = UnityEngine.Vector3.zero;
	[SerializeField]
	private UnityEngine.Color enableIconColor = UnityEngine.Color.white;
	[SerializeField]
	private UnityEngine.Color disableIconColor = UnityEngine.Color.gray;

	private bool isAvailable = false; // 権限が足りないなどを使用可不可で処理する。

	private ItemModel model;
	public ItemModel Model {
		get { return model; }
	}
	/// <summary>
	/// Setting this does not recolor the icon; the color changes only on the next UpdateView.
	/// </summary>
	public bool IsAvailable {
		get { return isAvailable; }
		set { isAvailable = value; }
	}
	private WindowUI rootUI;

	/// <summary>
	/// InventoryItem is cached here, so Initialize and UpdateView depend on Awake having already
	/// run.
	/// </summary>
	private void Awake() {
		inventoryItem = GetComponent<InventoryItem>();
	}

	public void Initialize(ItemModel model, bool isAvailable) {
		this.model = model;
		this.isAvailable = isAvailable; // この呼び出しは表示系で列挙する時しか呼ばれない
		UpdateView();
	}

	public void UpdateView() {
		// The enclosing window is looked up once and then used as the anchor for item tips.
		if(rootUI == null) {
			rootUI = GetComponentInParent<WindowUI>();
		}
		inventoryItem.Initialize(model);
		inventoryItem.Offset = fixingInventoryItemPos;
		inventoryItem.TipsTarget = rootUI.transform;
		SetIconColor(isAvailable);
	}

	public void OnUseAvatarPowerUpItem() {
		selectCursor.SetActive(true);
		if(onTap != null) {
		    onTap(this);
		}
	}

	public void SetActiveSelectCursor(bool isActive) {
		selectCursor.SetActive(isActive);
	}

	private void SetIconColor(bool isAvailable) {
		UnityEngine.Color color = isAvailable ? enableIconColor : disableIconColor;
		inventoryItem.SetColor(color);
	}
}
