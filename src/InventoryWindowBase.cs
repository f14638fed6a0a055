/*
 * A shared base for inventory windows that list a facility's items in a scrolling grid and offer
 * an expansion button. Start caches the player's item collection and the animator on the count
 * label. Subclasses then set items and facilityModel and call UpdateView to rebuild the grid.
 * OnExpandButton opens the expansion window for facilityModel. Once the expansion completes, it
 * rebuilds the list and plays the count label's effect and animation.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class InventoryWindowBase : WindowUI
{
	[SerializeField] protected Prefab inventoryItemPrefab;
	[SerializeField] protected UILabel titleLabel;
	[SerializeField] protected UILabel numLabel;
	[SerializeField] protected SliderAnimation itemBar;
	[SerializeField] protected UIGrid grid;
	[SerializeField] protected UIScrollView scrollView;

	protected Animator expandAnimator;

	protected ItemCollection inventory;
	protected FacilityModel facilityModel;
	protected List<ItemModel> items = new List<ItemModel>();
	protected List<InventoryItem> inventoryItems = new List<InventoryItem>();

	protected virtual void Start()
	{
		inventory = GameController.Instance.Items;
		expandAnimator = numLabel.GetComponent<Animator>();
	}

	protected virtual void UpdateView()
	{
		Util.DeleteAllChildren(grid.transform);
		foreach (ItemModel item in items)
		{
			// Items with a zero amount get no row.
			if (item.amount == 0)
			{
				continue;
			}
			var launchObject = Util.InstantiateTo(grid.gameObject, inventoryItemPrefab);
			var component = launchObject.GetComponent<InventoryItem>();
			component.gameObject.name = string.Format("{0:0000}", item.mstItemId);
			component.Initialize(item);
			inventoryItems.Add(component);
		}
		grid.Reposition();
		scrollView.ResetPosition();
	}

	protected void ResetExpandingAnimator()
	{
		if (expandAnimator == null)
		{
			return;
		}
		var controller = expandAnimator.runtimeAnimatorController;
		// Detaching and reattaching the controller resets the animator to its initial state. The
		// animator is then disabled until an expansion re-enables it.
		expandAnimator.runtimeAnimatorController = null;
		expandAnimator.runtimeAnimatorController = controller;
		expandAnimator.enabled = false;
	}

	public void OnExpandButton()
	{
		var window = UIManager.Instance.PresentUI<InventoryExtensionWindow>("InventoryExtensionWindow");
		window.Initialize(facilityModel);
		ResetExpandingAnimator();
		window.SetExpandCallback((d) =>
		{
			// The callback runs only after the expansion window's request completes, so this
			// window may already be destroyed.
			if (AlreadyDestroyed())
			{
				return;
			}
			UpdateView();
			var effect = numLabel.GetComponent<Effect>();
			effect.Show();
			expandAnimator.enabled = true;
		});
	}
}
