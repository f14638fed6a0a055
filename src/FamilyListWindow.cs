/*
 * Builds a scrolling list of family rows around one base avatar, in this order: father, mother,
 * spouse, the base avatar itself, then children and siblings. Relatives come from the given
 * AvatarCollection. If the collection returns no parent or spouse but the base avatar holds that
 * id, an empty row is added and filled once AvatarModel.Show answers. Taps select one row at a
 * time and raise OnAvatarSelected, or OnParentAvatarSelected for rows filled by id.
 */
using System.Collections.Generic;
using UnityEngine;

public class FamilyListWindow : WindowUI {
	[SerializeField]
	private GameObject itemPrefab;
	[SerializeField]
	private UIGrid grid;
	[SerializeField]
	private UIScrollView scrollView;

	private AvatarCollection allFamily = new AvatarCollection();
	private AvatarModel baseAvatar;
	private AvatarModel father;
	private AvatarModel mother;
	private AvatarModel spouse;
	private List<AvatarModel> children;
	private List<AvatarModel> siblings;
	protected List<FamilyListItem> itemList = new List<FamilyListItem>();

	public System.Action<AvatarModel> OnAvatarSelected;
	public System.Action<AvatarModel> OnParentAvatarSelected;

	/// <summary>
	/// FindFamily must run before UpdateListView, which reads the relatives it stores.
	/// </summary>
	public void Initialize(AvatarModel baseAvatar, AvatarCollection allFamily) {
		this.baseAvatar = baseAvatar;
		this.allFamily = allFamily;
		FindFamily();
		UpdateListView();
	}

	private void FindFamily() {
		this.father = this.allFamily.FindFather(this.baseAvatar, false);
		this.mother = this.allFamily.FindMother(this.baseAvatar, false);
		this.spouse = this.allFamily.FindSpouse(this.baseAvatar);
		this.children = this.allFamily.FindChildren(this.baseAvatar, false, false);
		this.siblings = this.allFamily.FindSiblings(this.baseAvatar, false, false);
	}

	private void UpdateListView() {
		// The list and the grid's children are emptied together, so itemList only holds rows
		// currently shown.
		itemList.Clear();
		Util.DeleteAllChildren(grid.transform);

		int index = 0;
		if (father != null) {
			InstantiateItem(father, AvatarModel.Relationship.Father, index++);
		} else if (baseAvatar.fatherId != null) {
			LoadRetiredAvatar(baseAvatar.fatherId.Value, AvatarModel.Relationship.Father, index++);
		}
		if (mother != null) {
			InstantiateItem(mother, AvatarModel.Relationship.Mother, index++);
		} else if (baseAvatar.motherId != null) {
			LoadRetiredAvatar(baseAvatar.motherId.Value, AvatarModel.Relationship.Mother, index++);
		}
		if (spouse != null) {
			InstantiateItem(spouse, AvatarModel.Relationship.Spouse, index++);
		} else if (baseAvatar.spouseId != null) {
			LoadRetiredAvatar(baseAvatar.spouseId.Value, AvatarModel.Relationship.Spouse, index++);
		}

		InstantiateItem(baseAvatar, AvatarModel.Relationship.Myself, index++);

		foreach (var child in children) {
			InstantiateItem(child, AvatarModel.Relationship.Children, index++);
		}


		foreach (var sibling in siblings) {
			InstantiateItem(sibling, AvatarModel.Relationship.Siblings, index++);
		}

		// Lays out the new children, then resets the scroll view to the start of the list.
		grid.repositionNow = true;
		grid.Reposition();
		scrollView.ResetPosition();
	}

	private void InstantiateItem(AvatarModel model, AvatarModel.Relationship relation, int index) {
		GameObject instance = Util.InstantiateTo(grid.gameObject, itemPrefab);
		var item = instance.GetComponent<FamilyListItem>();
		// A zero-padded prefix (index 7 gives 0007_) makes the names sort in the same order the
		// rows were added.
		instance.name = index.ToString("D4") + "_" + instance.name;
		item.Initialize(model, relation, this.baseAvatar);
		item.onTap = OnTapItem;
		itemList.Add(item);
	}

	private void OnTapItem(FamilyListItem listItem, AvatarModel model) {
		if (IsAnimating) { return; }

		if (OnAvatarSelected == null) { return; }

		// Clearing every row before selecting the tapped one keeps at most one row selected.
		foreach (var item in itemList) {
			item.Selected = false;
		}

		listItem.Selected = true;
		OnAvatarSelected(model);
	}

	private FamilyListItem InstantiateItemForRetiredAvatar(int index) {
		GameObject instance = Util.InstantiateTo(grid.gameObject, itemPrefab);
		var item = instance.GetComponent<FamilyListItem>();
		instance.name = index.ToString("D4") + "_" + instance.name;
		// Every row created by id reports taps here, a spouse row loaded this way included.
		item.onTap = OnTapItemForParent;
		itemList.Add(item);

		return item;
	}

	private void OnTapItemForParent(FamilyListItem listItem, AvatarModel model) {
		if (IsAnimating) { return; }
		
		if (OnParentAvatarSelected == null) { return; }
		
		foreach (var item in itemList) {
			item.Selected = false;
		}
		
		listItem.Selected = true;
		OnParentAvatarSelected(model);
	}

	private void LoadRetiredAvatar(int parentId, AvatarModel.Relationship relation, int index) {
		// The row exists before its avatar loads, so its Start shows the loading icon and disables
		// the button until Initialize runs in the callback.
		var item = InstantiateItemForRetiredAvatar(index);
		AvatarModel.Show(parentId, delegate(AvatarModel model) {
			// Stops filling the row if the window was destroyed before the reply came.
			if (this == null) { return; }
			item.Initialize(model, relation, baseAvatar);
		});
	}
}
