using UnityEngine;

public class CostumeCabinWindow : InventoryWindowBase {

	protected override void Start() {
		base.Start();
		items = inventory.WorkshopItems();
		facilityModel = SingletonBehaviour<GameController>.Instance.Facilities.CostumeCabin;
		// Fill is the count of pattern entries (not their amounts) over capacity, matching numLabel.
		itemBar.SetValue((float)inventory.WorkshopCount() / facilityModel.Capacity);
		UpdateView();
	}

	protected override void UpdateView() {
		titleLabel.text = facilityModel.Mst.name + "：";
		numLabel.text = string.Format("{0}/{1}", inventory.WorkshopCount(), facilityModel.Capacity);
		itemBar.SetGageDown(((float)inventory.WorkshopCount()) / facilityModel.Capacity, false);
		base.UpdateView();
	}
}
