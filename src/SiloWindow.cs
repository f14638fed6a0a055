/*
 * Lists the items stored in the silo and shows the stored count against the silo's capacity, both
 * as text and as a fill bar.
 */
using UnityEngine;

public class SiloWindow : InventoryWindowBase
{
	protected override void Start()
	{
		base.Start();
		items = inventory.SiloItems();
		facilityModel = GameController.Instance.Facilities.Silo;
		// The fill fraction is count over capacity; e.g. 30 items in a 60-capacity silo sets the
		// bar to 0.5.
		itemBar.SetValue((float)inventory.SiloCount() / (float)facilityModel.Capacity);
		UpdateView();
	}

	protected override void UpdateView()
	{
		titleLabel.text = facilityModel.Mst.name + "：";
		numLabel.text = string.Format("{0}/{1}", inventory.SiloCount(), facilityModel.Capacity);
		// Runs on each rebuild, including after an expansion, so the count and bar reflect the new
		// capacity.
		itemBar.SetGageDown((float)inventory.SiloCount() / (float)facilityModel.Capacity, false);
		base.UpdateView();
	}
}
