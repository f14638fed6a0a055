/*
 * Displays one inventory item as an icon with an optional amount label, and opens a detail tooltip
 * on press or long press. The tooltip closes again on release or drag. Initialize stores the item
 * and loads its sprite asynchronously, and every method that touches the amount label checks it
 * for null. OpenDetailUI chooses a parameter-boost popup or a general detail popup by item kind
 * and attaches it under the nearest parent BaseUI. It anchors the popup to TipsTarget, or else to
 * the top or bottom anchor depending on where the item sits on screen.
 */
using UnityEngine;

public class InventoryItem : MonoBehaviour
{
	public enum PressEventType
	{
		//プレスイベントで詳細を開く
		Press,
		//ロングプレスイベントで詳細を開く
		LongPress
	}

	[SerializeField] UI2DSprite icon;
	[SerializeField] UILabel amountLabel;
	[SerializeField] Transform top;
	[SerializeField] Transform bottom;
	/// <summary>
	/// Passed to the detail popup, which adds it to the anchor's position every frame.
	/// </summary>
	public Vector3 Offset { get; set; }
	/// <summary>
	/// When true, OpenDetailUI never opens a popup, whichever press mode is set.
	/// </summary>
	[SerializeField] bool dontOpenDetailOnPress = false;

	[SerializeField] PressEventType pressEventType = PressEventType.Press;

	ItemModel item;
	public ItemModel Item { get { return item; } }

	/// <summary>
	/// Set by a drag and cleared on release, so a long press that turned into a drag does not open
	/// the popup.
	/// </summary>
	bool dragging = false;
	/// <summary>
	/// Holds the open popup and blocks a second one from opening while it is non-null.
	/// </summary>
	BaseUI detailUI;
	BaseUI detailRootUI;

	/// <summary>
	/// ツールチップを開く場所をアサインせず指定する場合はセット
	/// </summary>
	public Transform TipsTarget { get; set; }

	void Awake()
	{
		if (pressEventType == PressEventType.LongPress)
		{
			// An existing long-press component is reused as configured. A newly added one waits
			// 0.3 seconds, does not send on the initial press, and uses float.MaxValue as its
			// interval.
			UILongPress uiLongPress = this.GetComponent<UILongPress>();
			if (uiLongPress == null)
			{
				uiLongPress = gameObject.AddComponent<UILongPress>();
				uiLongPress.sendEventOnPress = false;
				uiLongPress.duration = 0.3f;
				uiLongPress.interval = float.MaxValue;
			}
		}
	}

	public void Initialize(ItemModel item)
	{
		// Clears the previous sprite before the asynchronous load so a reused row does not show
		// the old item's icon in the meantime.
		icon.sprite2D = null;
		this.item = item;
		UpdateAmount();
		UpdateView();
	}

	public void SetColor(Color color)
	{
		icon.color = color;
		if (amountLabel != null)
		{
			amountLabel.color = color;
		}
	}

	public void SetEnable(bool enabled)
	{
		icon.gameObject.SetActive(enabled);
		if (amountLabel != null)
		{
			amountLabel.gameObject.SetActive(enabled);
		}

		// Disabling the component also makes OpenDetailUI return early.
		this.enabled = enabled;
	}

	void UpdateView()
	{
		if (item == null)
		{
			return;
		}

		if (this != null)
		{
			SingletonBehaviour<AssetManager>.Instance.Get<Sprite>(item.MstItem.imagePath, s =>
			{
				icon.sprite2D = s;
			});
		}
	}

	public void UpdateAmount()
	{
		if (amountLabel == null)
		{
			return;
		}
		amountLabel.text = item != null ? item.amount.ToString() : "0";
	}

	public void SetAmountLabelText(string labelText)
	{
		if (amountLabel != null)
		{
			amountLabel.text = labelText;
		}
	}

	public void SetAmountLabelText(string labelText, Color color)
	{
		if (amountLabel != null)
		{
			// Resets the base colour to white so the BBCode colour prefix alone decides the
			// visible colour of the text that follows.
			amountLabel.color = Color.white;
			string bbCode = Util.GetColorBBCode(color);
			string amountText = bbCode + labelText;
			SetAmountLabelText(amountText);
		}
	}

	void OnPress(bool isPress)
	{
		// In Press mode the popup opens at touch-down; in LongPress mode opening waits for
		// OnLongPressInterval. Releasing always clears the drag flag and closes any popup.
		if (isPress)
		{
			if (pressEventType == PressEventType.Press)
			{
				OpenDetailUI();
			}
		}
		else
		{
			dragging = false;
			CloseDetailUI();
		}
	}

	void OnDrag()
	{
		dragging = true;
		CloseDetailUI();
	}

	void OnLongPressInterval(float pressedTime)
	{
		if (pressEventType != PressEventType.LongPress)
		{
			return;
		}
		//ドラグ中ならだめ
		if (dragging)
		{
			return;
		}

		OpenDetailUI();
	}

	public void OpenDetailUI()
	{
		if (dontOpenDetailOnPress)
		{
			return;
		}

		//重複させない。
		if (detailUI != null)
		{
			return;
		}

		if (!this.enabled)
		{
			return;
		}

		//表示項目チェック
		if (item == null || item.MstItem == null)
			return;

		if (detailRootUI == null)
		{
			// Cached on first use; the popup is added as a child of this ancestor UI.
			detailRootUI = GetComponentInParent<BaseUI>();
		}

		if (item.MstItem.IsAbilityItem || item.MstItem.IsSkillItem)
		{
			detailUI = UIManager.Instance.GenerateUI<ParamUpItemDetailUI>("ParamUpItemDetailUI");
		}
		else
		{
			detailUI = UIManager.Instance.GenerateUI<InventoryItemDetailUI>("InventoryItemDetailUI");
		}

		detailRootUI.AddChild(detailUI);

		Transform target;
		if (TipsTarget != null)
		{
			target = TipsTarget;
		}
		else
		{
			// Items whose screen y is below half the screen height use the top anchor, and others
			// use the bottom anchor. For example, on a 1080-pixel-high screen, y 300 picks top and
			// y 700 picks bottom.
			target = UIManager.WorldToScreenPoint(transform.position).y < Screen.height / 2
				? top
				: bottom;
		}

		// Uses the same item test as above, so each cast matches the popup type that was created.
		if (item.MstItem.IsAbilityItem || item.MstItem.IsSkillItem)
		{
			(detailUI as ParamUpItemDetailUI).Initialize(item.MstItem, target, Offset);
		}
		else
		{
			(detailUI as InventoryItemDetailUI).Initialize(item.MstItem, target, Offset);
		}

		detailUI.Open();
	}

	public void CloseDetailUI()
	{
		if (detailUI != null)
		{
			detailUI.Close();
		}
	}
}
