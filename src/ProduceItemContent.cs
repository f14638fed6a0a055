/*
 * Draggable recipe entry for the produce dialog, built on NGUI's UIDragDropItem. It shows the
 * recipe's product through InventoryItem and reports presses for the detail panel. After a drop on
 * a ProduceStock it raises OnStartProduce. On any release it snaps back to where the drag began.
 * The dialog sets every callback.
 */
using System;
using UnityEngine;

public class ProduceItemContent : UIDragDropItem {
	private MstItemRecipe recipe;
    private ItemModel item;

    protected Vector3 startLocalPos;

	[SerializeField] private InventoryItem inventory;

	public Action<MstItemRecipe> OnItemPress;

	public Action<ProduceItemContent> OnDragStart;

	public Action<Vector3> OnDragMove;

	public Action<ProduceItemContent> OnRelease;

	public Action<MstItemRecipe> OnStartProduce;

	public void Initialize(MstItemRecipe recipe, bool isSkillOk) {
		var itemID = recipe.productId;
		item = SingletonBehaviour<GameController>.Instance.Items.FindByMstID(itemID);
		inventory.Initialize(item);

        if (!isSkillOk)
        {
            // Only tints the item; unlike SetActiveItem(false), the collider stays enabled, so it
            // can still be dragged.
            inventory.SetColor(Color.gray);
        }

		this.recipe = recipe;
	}

	// ページを押すだけでも呼ばれる
	protected void OnPress(bool isPressed) {
		base.OnPress(isPressed);
		// A press sends the recipe and a release sends null, which the dialog uses to show and
		// then hide the detail panel.
		if (isPressed) {
            if (OnItemPress != null) {
                OnItemPress(recipe);
            }
        } else {
            if (OnItemPress != null) {
                OnItemPress(null);
            }
        }
	}

    /// <summary>
    /// Follows the base drag start. It disables the button, or the collider when there is no
    /// button, moves the item under the drag root if one exists, and zeroes z.
    /// </summary>
    protected override void OnDragDropStart() {
        if (!draggedItems.Contains(this)) {
            draggedItems.Add(this);
        }
        if (mButton != null) {
            mButton.isEnabled = false;
        }
        else if (mCollider != null) {
            mCollider.enabled = false;
        }
        mParent = mTrans.parent;
        mRoot = NGUITools.FindInParents<UIRoot>(mParent);
        if (UIDragDropRoot.root != null) {
            mTrans.parent = UIDragDropRoot.root;
        }
        var pos = mTrans.localPosition;
        pos.z = 0f;
        mTrans.localPosition = pos;
        NGUITools.MarkParentAsChanged(gameObject);
        // Recorded after reparenting, so the position is relative to the drag root.
        startLocalPos = mTrans.localPosition;

        if (OnDragStart != null) {
            OnDragStart(this);
        }
    }

    protected override void OnDragDropMove(Vector2 delta) {
        if (OnDragMove != null) {
            OnDragMove(delta);
        }
		base.OnDragDropMove(delta);
    }

	protected override void OnDragDropRelease(GameObject surface) {
		// Production starts only when the surface has a ProduceStock. Any other drop still snaps
		// back and fires OnRelease.
		if (surface == null) {
			Debug.Log("collider none.");
		} else {
            if (surface.GetComponent<ProduceStock>() == null)
            {
                Debug.Log("not surface 'ProduceStock'");
            }
            else if (OnStartProduce != null)
            {
                OnStartProduce(recipe);
            }
		}

        transform.localPosition = startLocalPos;

        if (OnRelease != null) {
            OnRelease(this);
        }

		base.OnDragDropRelease(surface);
	}

	private void UpdatePosition(Vector3 fingerPosition) {
        // ドラッグ先のポジションを更新したい
        var localPosition = UICamera.mainCamera.ScreenToWorldPoint(fingerPosition);
        transform.position = localPosition;
	}

    public void SetActiveItem(bool flag) {
		// Disabling the collider stops NGUI presses and drags from reaching this item.
		collider.enabled = flag;

		if (flag) {
			inventory.SetColor(Color.white);
		} else {
            inventory.SetColor(Color.gray);
		}
    }
}
