/*
 * Barn view of the inventory window. Start loads the barn items and the barn facility, which
 * UpdateView reads, then fills the bar with count over capacity; for example, 30 of 60 gives 0.5.
 */
using UnityEngine;

public class BarnWindow : InventoryWindowBase {

	protected override void Start() {
		base.Start();
		items = inventory.BarnItems();
		facilityModel = SingletonBehaviour<GameController>.Instance.Facilities.Barn;
		itemBar.SetValue((float)inventory.BarnCount() / facilityModel.Capacity);
		UpdateView();
	}

	protected override void UpdateView() {
		titleLabel.text = facilityModel.Mst.name + "：";
		numLabel.text = string.Format("{0}/{1}", inventory.BarnCount(), facilityModel.Capacity);
		itemBar.SetGageDown(((float)inventory.BarnCount()) / facilityModel.Capacity, false);
		base.UpdateView();
	}
}
