/*
 * Lets the player pick one couple and reports it through onDecide. Initialize only stores the
 * title and list. Rows are built when the window appears: WillAppear copies a loading icon into
 * loadingIcon, and OnAppear clears that icon and the grid, then creates one row per couple. The
 * first row starts selected, taps move the selection, and the decide button reports the selected
 * couple and then closes the window.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

///結婚する夫婦を選択するウィンドウ
public class MarriedCoupleSelectWindow : WindowUI
{
	[SerializeField]
	private UILabel titleNameLabel;
	
	[SerializeField]
	private GameObject itemPrefab;

	[SerializeField]
	private UIGrid grid;

	[SerializeField]
	private UIScrollView scrollView;

	[SerializeField]
	private GameObject loadingIcon;

	private List<AvatarCouple> avatarCouples = new List<AvatarCouple>();
	private List<MarriedCoupleSelectItem> itemList = new List<MarriedCoupleSelectItem>();

	private AvatarCouple selectedCouple;

	public Action<AvatarCouple> onDecide;

    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="title">タイトル</param>
    /// <param name="couples">夫婦リスト</param>
	public void Initialize (string title, List<AvatarCouple> couples)
	{
		this.titleNameLabel.text = title;
		// Stores the caller's list itself, so edits made to it before the window appears show up
		// in the rows.
		this.avatarCouples = couples;
	}

	private void UpdateView ()
	{
		Util.DeleteAllChildren(loadingIcon.transform);
		Util.DeleteAllChildren(this.grid.transform);
		this.GenerateItem ();
	}

	public void OnDecideButton() {

		// With an empty list nothing is ever selected. The button then does nothing and the window
		// stays open.
		if (this.selectedCouple == null) {
			return;
		}

		if (this.onDecide != null) {
			this.onDecide.Invoke (this.selectedCouple);
		}
		this.Close ();
	}

	protected override void WillAppear ()
	{
		SingletonBehaviour<UIManager>.Instance.CopyLoadingIconTo (this.loadingIcon, 100);
	}

	protected override void OnAppear ()
	{
		this.UpdateView ();
		base.OnAppear ();
	}

	protected virtual void GenerateItem ()
	{
		this.itemList.Clear ();
		// Resets the selection so a rebuild never keeps a couple from the previous set of rows.
		this.selectedCouple = null;

		for (int i = 0; i < this.avatarCouples.Count; i++) {
			AvatarCouple avatar = this.avatarCouples [i];

			GameObject itemObj = Util.InstantiateTo (this.grid.gameObject, this.itemPrefab);
			MarriedCoupleSelectItem item = itemObj.GetComponent<MarriedCoupleSelectItem>();
			// Prefixes the index padded to four digits; index 7 gives a name starting "0007_".
			// Names then sort in list order for up to 10000 rows.
			itemObj.name = i.ToString ("D4") + "_" + itemObj.name;
			item.Initialize (this.avatarCouples[i]);
			item.onTap = this.TapItem;
			// The first couple is the default choice, so deciding without a tap returns it.
			if (i == 0) {
				item.IsSelect = true;
				selectedCouple = avatar;
			}
			this.itemList.Add (item);
		}
		this.grid.Reposition ();
		this.scrollView.ResetPosition ();
	}

	private void TapItem (MarriedCoupleSelectItem item)
	{
		this.selectedCouple = item.AvatarCouple;
		foreach (MarriedCoupleSelectItem i in this.itemList) {
			// Rows whose couple equals the tapped one are highlighted; every other row is cleared.
			i.IsSelect = (i.AvatarCouple == selectedCouple);
		}
	}
}
