using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 来訪アバターの管理
/// Ingame scene object, used at home. Avatars of neighbours who visited lately, and of
/// neighbours who came shopping with their cart, walk about in an area of the territory each.
/// Tapping a visitor opens its window: the neighbour's head (NeighborHeadAvatarWindow) or the
/// shopper's request (ShoppingAvatarWindow).
/// </summary>
public class VisitedAvatarManager : SingletonBehaviour<VisitedAvatarManager>
{
	//======================================================================
	// Field
	//======================================================================
	// The areas are parallelograms spanned from the start position along TerritorySettings.axisU
	// and axisV, in world units.
	[SerializeField]
	private Vector2 neighborAreaStartPos;

	[SerializeField]
	private float neighborAreaSizeU = 200f;

	[SerializeField]
	private float neighborAreaSizeV = 200f;

	[SerializeField]
	private Vector2 shopperAreaStartPos;

	[SerializeField]
	private float shopperAreaSizeU = 200f;

	[SerializeField]
	private float shopperAreaSizeV = 200f;

	private List<VisitedAvatar> visitedAvatars = new List<VisitedAvatar>();

	// Only one visitor window at a time.
	private BaseUI window = null;

	//======================================================================
	// Initialize
	//======================================================================
	public void InitializeNeighbors(NeighborVisitHistoryModel[] histories)
	{
		visitedAvatars.RemoveAll(v => !(v is VisitedShoppingAvatar));
		foreach (NeighborVisitHistoryModel history in histories)
		{
			AvatarControl control = SingletonBehaviour<AvatarManager>.Instance.GenerateVisitedNeighborAvatar(history);
			var visited = new VisitedAvatar(control, neighborAreaStartPos, neighborAreaSizeU, neighborAreaSizeV);
			visitedAvatars.Add(visited);
			control.SetVisitedNeighbor(RandomPoint(visited));
			NeighborVisitHistoryModel tapped = history;
			control.extraTapTrigger = (isHome, avatar) => OpenNeighborWindow(tapped);
		}
	}

	public void InitializeShoppers(ShoppingCartNeighborModel[] shoppers)
	{
		visitedAvatars.RemoveAll(v => v is VisitedShoppingAvatar);
		foreach (ShoppingCartNeighborModel shopper in shoppers)
		{
			AvatarControl control = SingletonBehaviour<AvatarManager>.Instance.GenerateVisitedShoppingAvatar(shopper);
			var visited = new VisitedShoppingAvatar(control, shopper, shopperAreaStartPos, shopperAreaSizeU, shopperAreaSizeV);
			visitedAvatars.Add(visited);
			control.SetVisitedShopper(RandomPoint(visited));
			ShoppingCartNeighborModel tapped = shopper;
			control.extraTapTrigger = (isHome, avatar) => OpenShoppingWindow(tapped);
		}
	}

	/// <summary>
	/// Visitors start at different points of their area.
	/// </summary>
	private static Vector2 RandomPoint(VisitedAvatar visited)
	{
		Vector2 axisU = TerritorySettings.axisU;
		Vector2 axisV = TerritorySettings.axisV;
		float u = Random.Range(0f, visited.AreaSizeU);
		float v = Random.Range(0f, visited.AreaSizeV);
		return visited.AreaStartPos + u * axisU + v * axisV;
	}

	//======================================================================
	// Find
	//======================================================================
	/// <summary>
	/// The visitor record of the avatar, a VisitedShoppingAvatar for a shopper; null for any other
	/// avatar.
	/// </summary>
	public VisitedAvatar FindVisitedAvatar(AvatarControl avatar)
	{
		return visitedAvatars.Find(v => v.Control == avatar);
	}

	//======================================================================
	// Window
	//======================================================================
	private void OpenNeighborWindow(NeighborVisitHistoryModel history)
	{
		if (window != null)
		{
			return;
		}
		NeighborHeadAvatarWindow neighborWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<NeighborHeadAvatarWindow>("NeighborHeadAvatarWindow");
		neighborWindow.Initialize(history);
		window = neighborWindow;
	}

	private void OpenShoppingWindow(ShoppingCartNeighborModel shopper)
	{
		if (window != null)
		{
			return;
		}
		ShoppingAvatarWindow shoppingWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<ShoppingAvatarWindow>("ShoppingAvatarWindow");
		shoppingWindow.Initialize(shopper);
		window = shoppingWindow;
	}
}
