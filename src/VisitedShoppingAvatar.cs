using UnityEngine;

/// <summary>
/// A neighbour's avatar that came shopping with its cart, with what it offers for sale.
/// </summary>
public class VisitedShoppingAvatar : VisitedAvatar
{
	private readonly ShoppingCartNeighborModel model;

	public VisitedShoppingAvatar(AvatarControl control, ShoppingCartNeighborModel model, Vector2 areaStartPos, float areaSizeU, float areaSizeV)
		: base(control, areaStartPos, areaSizeU, areaSizeV)
	{
		this.model = model;
	}

	public ShoppingCartNeighborModel Model
	{
		get { return model; }
	}
}
