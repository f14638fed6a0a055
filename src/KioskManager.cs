using UnityEngine;

/// <summary>
/// キオスクの管理
/// Ingame scene object. While visiting a neighbour, the neighbour's kiosk shows its effect icons
/// when it has goods for sale; the visit response (NeighborModel.kioskProductExist) says so. At
/// home the own kiosk's sold-out effect comes from polling instead, so this is read only away
/// from home.
/// </summary>
public class KioskManager : SingletonBehaviour<KioskManager>
{
	public bool ExistsProduct
	{
		get { return IngameController.Instance.Neighbor.model.kioskProductExist; }
	}
}
