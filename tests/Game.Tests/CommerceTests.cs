using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Xunit;

// Orders and commerce: the order board and its truck, the princess's orders, order
// slots, the kiosk, shopping carts, shoppers from next door, the harbor, exploration and the mailbox.
public class CommerceTests
{
	static GameController Game { get { return SingletonBehaviour<GameController>.Instance; } }

	static int CostumeAmount(int mstCostumeId, int mstCostumeColorId)
	{
		CostumeModel[] costumes = null;
		CostumeModel.Inventory(models => costumes = models);
		Assert.True(Play.Until(() => costumes != null));
		return costumes.Count(c => c.mstCostumeId == mstCostumeId && c.mstCostumeColorId == mstCostumeColorId);
	}

	static OrderModel[] LoadOrders()
	{
		OrderModel[] orders = null;
		OrderModel.Load(Game.User).Subscribe(o => orders = o);
		Assert.True(Play.Until(() => orders != null));
		return orders;
	}

	static KioskProductModel[] LoadKiosk(int userId)
	{
		KioskProductModel[] products = null;
		KioskProductModel.Index(userId, models => products = models);
		Assert.True(Play.Until(() => products != null));
		return products;
	}

	static ShoppingCartModel[] LoadCarts()
	{
		ShoppingCartModel[] carts = null;
		ShoppingCartModel.Index().Subscribe(c => carts = c);
		Assert.True(Play.Until(() => carts != null));
		return carts;
	}

	static NeighborVisitHistoryModel.Neghbors LoadHistory()
	{
		NeighborVisitHistoryModel.Neghbors? history = null;
		NeighborVisitHistoryModel.Index().Subscribe(h => history = h);
		Assert.True(Play.Until(() => history != null));
		return history.Value;
	}

	static CostumePatternLineupModel[] LoadHarbor()
	{
		CostumePatternLineupModel[] lineup = null;
		CostumePatternLineupModel.HarborIndex((models, operationalAt, evtModels, evt) => lineup = models);
		Assert.True(Play.Until(() => lineup != null));
		return lineup;
	}

	static LetterModel[] LoadLetters()
	{
		LetterModel[] letters = null;
		LetterModel.Index(models => letters = models);
		Assert.True(Play.Until(() => letters != null));
		return letters;
	}

	static FacilityModel LoadFacility(int id)
	{
		FacilityModel[] facilities = null;
		FacilityModel.Index(models => facilities = models);
		Assert.True(Play.Until(() => facilities != null));
		return facilities.First(f => f.id == id);
	}

	// An order picked on the board shows the goods it needs, held/needed, and goes by truck; the truck, tapped
	// when it is back, brings the order's money
	[Fact]
	public void OrderSentByTruckBringsItsMoneyWhenTheTruckIsTapped()
	{
		Play.Home();
		int money = Play.ReloadUser().status.money;
		UnityEngine.Object.FindObjectOfType<OrderBoardFacility>().OnTap(true);
		Assert.True(Play.Until(() => Play.Shown<OrderBoardItem>() != null));
		var item = UnityEngine.Object.FindObjectsOfType<OrderBoardItem>().First(i => i.Order != null && !i.Order.IsPrincessOrder && !i.Order.IsKingOrder && i.Order.IsEnabled && i.Order.IsPossible(Game.Items));
		var order = item.Order;
		var required = order.mstOrder.requiredItems[0];
		int held = Play.ItemAmount(required.mstItemId);

		item.SendMessage("OnClick");
		Assert.Equal(held + "/" + required.amount, Play.Shown<OrderBoardDetail>().consumptionItemList[0].NumLabel.text);
		Play.Shown<OrderBoardWindow>().OnTruck();
		var truck = UnityEngine.Object.FindObjectOfType<Truck>();
		Assert.True(Play.Until(() => truck.ActionState == Truck.ActionStateType.Arrived, 30));
		truck.OnTap(true);

		Assert.True(Play.Until(() => OrderBoardManager.Instance.GetCompleteOrder() == null));
		Assert.Equal(held - required.amount, Play.ItemAmount(required.mstItemId));
		Assert.Equal(money + order.mstOrder.money, Play.ReloadUser().status.money);
	}

	// An order thrown in the dust box is replaced by another one in its slot
	[Fact]
	public void DiscardedOrderLeavesTheBoard()
	{
		Play.Veteran();
		var order = LoadOrders().First(o => !o.IsPrincessOrder && !o.IsKingOrder);

		OrderModel next = null;
		order.Delete(m => next = m);
		Assert.True(Play.Until(() => next != null));

		var board = LoadOrders();
		Assert.DoesNotContain(board, o => o.id == order.id);
		Assert.Contains(board, o => o.id == next.id && o.number == order.number);
	}

	// At rank 13 the princess's order, confirmed on the board, shows its dress missing (0/1, in red) and goes by
	// truck (the dress bought with crystals); the truck, tapped when it is back, brings the rank points, and a new order
	// is ready
	[Fact]
	public void PrincessOrderSentByTruckBringsRankPoints()
	{
		Play.Home("noble");
		var user = Play.ReloadUser();
		UnityEngine.Object.FindObjectOfType<OrderBoardFacility>().OnTap(true);
		Play.CloseSupplementalTutorial();
		Assert.True(Play.Until(() => Play.Shown<PrincessOrderBoardItem>() != null));
		var item = Play.Shown<PrincessOrderBoardItem>();
		var order = (PrincessOrderModel)item.Order;

		item.SendMessage("OnClick");
		Play.Shown<ConfirmDialog>().OnOKButtonClicked();
		Assert.True(order.IsEnabled);
		Assert.Equal("[ff0000]0[-]/1", Play.Shown<OrderBoardDetail>().consumptionItemList[0].NumLabel.text);
		Play.Shown<OrderBoardWindow>().OnTruck();
		Play.Shown<ShortageItemDialog>().OnOKButtonClicked();
		var truck = UnityEngine.Object.FindObjectOfType<Truck>();
		Assert.True(Play.Until(() => truck.ActionState == Truck.ActionStateType.Arrived, 30));
		truck.OnTap(true);

		Assert.True(Play.Until(() => OrderBoardManager.Instance.GetCompleteOrder() == null));
		Assert.Equal(PrincessOrderModel.States.Ready, OrderBoardManager.Instance.GetPrincessOrder().princessOrderState);
		int rankPoint = order.GainedRankPoint(user.status.rankLevel);
		Assert.True(rankPoint > 0);
		Assert.Equal(user.status.rankPoint + rankPoint, Play.ReloadUser().status.rankPoint);
	}

	// A crystal-locked slot of the board is bought open and gets an order (OrderBoardWindow's lock button
	// -> UseDiamondWindow)
	[Fact]
	public void UnlockedOrderSlotGetsAnOrderForItsCrystals()
	{
		Play.Home();
		var board = Game.Facilities.OrderBoard;
		var expansion = board.NextExpansion;
		int crystal = Game.User.status.crystal;
		UnityEngine.Object.FindObjectOfType<OrderBoardFacility>().OnTap(true);
		Assert.True(Play.Until(() => Play.Shown<UseDiamondButton>() != null));

		UnityEngine.Object.FindObjectsOfType<UseDiamondButton>().First().OnClick();
		Play.Shown<UseDiamondWindow>().OnOKButtonClicked();

		Assert.True(Play.Until(() => board.NextExpansion != expansion));
		var order = LoadOrders().Single(o => o.number == OrderModel.lockOrderNumberMin);
		Assert.Equal(order.id, OrderBoardManager.Instance.FindOrInitializeByIndex(OrderModel.lockOrderNumberMin).id);
		Assert.Equal(crystal - expansion.Ingredients[0].amount, Play.ReloadUser().status.crystal);
		Assert.Equal(board.mstFacilityExpansionId, LoadFacility(board.id.Value).mstFacilityExpansionId);
	}

	// A slot dearer than the crystals the server holds (fewer than the HUD still shows) is refused there, as
	// the program's own check refuses it: the error window, the slot stays locked and nothing is taken
	[Fact]
	public void OrderSlotBeyondTheCrystalsHeldIsRefused()
	{
		Play.Home();
		var board = Game.Facilities.OrderBoard;
		int crystal = board.NextExpansion.Ingredients[0].amount - 1;
		var server = GameServer.Server.Store;
		server.Crystal(crystal - (int)server.Status["crystal"]);
		UnityEngine.Object.FindObjectOfType<OrderBoardFacility>().OnTap(true);
		Assert.True(Play.Until(() => Play.Shown<UseDiamondButton>() != null));

		UnityEngine.Object.FindObjectsOfType<UseDiamondButton>().First().OnClick();
		Play.Shown<UseDiamondWindow>().OnOKButtonClicked();

		Assert.True(Play.Until(() => Play.Shown<ErrorWindow>() != null));
		Assert.Equal(crystal, Play.ReloadUser().status.crystal);
		Assert.Equal(board.mstFacilityExpansionId, LoadFacility(board.id.Value).mstFacilityExpansionId);
		Assert.DoesNotContain(LoadOrders(), o => o.number == OrderModel.lockOrderNumberMin);
	}

	// Goods put out in the kiosk leave the barn; a basket sold meanwhile gives its takings
	[Fact]
	public void KioskShowsGoodsPutOutAndPaysForGoodsSold()
	{
		Play.Veteran();
		int userId = Game.User.id.Value;
		var sold = LoadKiosk(userId).First(k => k.IsNpcSold);
		int takings = sold.SellPrice;
		int money = Game.User.status.money;
		int wheat = Play.ItemAmount(1);

		bool collected = false;
		sold.Collect(() => collected = true);
		Assert.True(Play.Until(() => collected));
		var product = new KioskProductModel { basketNumber = sold.basketNumber, mstItemId = 1, amount = 4, price = 6 };
		KioskProductModel shown = null;
		product.Exhibition(k => shown = k);
		Assert.True(Play.Until(() => shown != null));

		var kiosk = LoadKiosk(userId);
		Assert.Single(kiosk);
		Assert.True(kiosk[0].IsExhibit);
		Assert.False(kiosk[0].IsNpcSold);
		Assert.Equal(4, kiosk[0].amount);
		Assert.Equal(wheat - 4, Play.ItemAmount(1));
		Assert.Equal(money + takings, Play.ReloadUser().status.money);
	}

	// Buying from a neighbour's kiosk brings the goods for the money; goods sold are gone
	[Fact]
	public void GoodsBoughtFromANeighboursKioskCannotBeBoughtAgain()
	{
		Play.Veteran();
		var goods = LoadKiosk(2).First(k => k.IsExhibit && !k.IsSold && !k.IsNpcSold);
		int money = Game.User.status.money;
		int held = Play.ItemAmount(goods.mstItemId);

		bool bought = false;
		goods.Purchase(Game.User.nickname, () => bought = true, m => { });
		Assert.True(Play.Until(() => bought));
		var again = LoadKiosk(2).First(k => k.id == goods.id);
		string conflict = null;
		again.Purchase(Game.User.nickname, () => { }, m => conflict = m);
		Assert.True(Play.Until(() => conflict != null));

		Assert.True(again.IsSold);
		Assert.Equal(Game.User.nickname, again.purchasedUserName);
		Assert.Equal(held + goods.amount, Play.ItemAmount(goods.mstItemId));
		Assert.Equal(money - goods.price, Play.ReloadUser().status.money);
	}

	// An avatar goes shopping with the free cart from the stand, is sped up for 2 crystals a good, and the
	// goods it brings are collected from the stand
	[Fact]
	public void ShoppingCartSpedUpBringsTheGoodsToTheStand()
	{
		Play.Home();
		var user = Play.ReloadUser();
		var stand = UnityEngine.Object.FindObjectOfType<ShoppingCartFacility>();
		stand.OnTap(true);
		Play.CloseSupplementalTutorial();
		Assert.True(Play.Until(() => Play.Shown<ShoppingCartItem>() != null));
		var item = UnityEngine.Object.FindObjectsOfType<ShoppingCartItem>().OrderBy(i => i.cart.Model.cartNumber).First();
		var cart = item.cart;

		item.OnButtonTap();
		Play.Shown<RentalCartWindow>().OnRentalButton();
		Assert.True(Play.Until(() => Play.Shown<AvatarSelectItem>(i => i.avatar != null && i.avatar.name == "Beth") != null));
		Play.Shown<AvatarSelectItem>(i => i.avatar.name == "Beth").OnTap();
		Play.Shown<AvatarSelectWindow>().OnDecideButton();
		Assert.True(Play.Until(() => Play.Shown<ShoppingWindow>() != null));
		var shopping = Play.Shown<ShoppingWindow>();
		var product = Play.Field<MstProduct[]>(shopping, "products")[0];
		int held = Play.ItemAmount(product.productId);
		shopping.OnPlusAmountButton();
		shopping.OnPlusAmountButton();
		shopping.OnGoButton();
		Assert.True(Play.Until(() => cart.Model.IsShopping && Play.Shown<InnerUIRemainingTime>() != null));
		Play.Shown<InnerUIRemainingTime>().OnShortenButton();
		Play.Shown<UseDiamondWindow>().OnOKButtonClicked();
		Assert.True(Play.Until(() => Play.Shown<FacilityProduct>(f => f.transform.IsChildOf(stand.transform)) != null, 60));
		Play.Shown<FacilityProduct>(f => f.transform.IsChildOf(stand.transform)).OnTap(true);

		Assert.True(Play.Until(() => Play.ItemAmount(product.productId) == held + 3));
		var after = Play.ReloadUser();
		Assert.Equal(user.status.money - product.kioskDefaultMoney * 3, after.status.money);
		Assert.Equal(user.status.crystal - 2 * 3, after.status.crystal);
	}

	// A neighbour's shopper visiting the town buys goods from the player
	[Fact]
	public void SellingToANeighboursShopperPaysTheCartPrice()
	{
		Play.Veteran();
		var shopper = LoadHistory().shoppingCart[0];
		int mstItemId = shopper.GetProduct(Game.Items).mstItemId;
		int held = Play.ItemAmount(mstItemId);
		int money = Game.User.status.money;

		bool sold = false;
		ShoppingCartModel.Sell(shopper, () => sold = true, m => { });
		Assert.True(Play.Until(() => sold));
		string conflict = null;
		ShoppingCartModel.Sell(shopper, () => { }, m => conflict = m);
		Assert.True(Play.Until(() => conflict != null));

		Assert.Empty(LoadHistory().shoppingCart);
		Assert.Equal(held - shopper.amount, Play.ItemAmount(mstItemId));
		Assert.Equal(money + shopper.Price, Play.ReloadUser().status.money);
	}

	// A costume pattern is traded from the ship for goods (tap the harbor, the window's trade button, OK)
	[Fact]
	public void HarborTradesAPatternForGoods()
	{
		Play.Home();
		UnityEngine.Object.FindObjectOfType<HarborFacility>().OnTap(true);
		Play.CloseSupplementalTutorial();
		Assert.True(Play.Until(() => Play.Shown<HarborWindow>() != null));
		var window = Play.Shown<HarborWindow>();
		var lineups = Play.Field<List<CostumePatternLineupModel>>(window, "lineups");
		Assert.True(Play.Until(() => lineups.Count > 0 || (lineups = Play.Field<List<CostumePatternLineupModel>>(window, "lineups")).Count > 0));
		while (!lineups[Play.Field<int>(window, "selectedIndex")].IsItemTrade) window.OnRightButton();
		var lineup = lineups[Play.Field<int>(window, "selectedIndex")];
		var ingredient = lineup.MstItemRecipe.ingredients[0];
		int held = Play.ItemAmount(ingredient.mstItemId);
		int patterns = Play.ItemAmount(lineup.mstItemId);

		window.OnTradeButton();
		Play.Shown<ConfirmDialog>().OnOKButtonClicked();

		Assert.True(Play.Until(() => LoadHarbor().First(l => l.id == lineup.id).soldout));
		Assert.Equal(patterns + lineup.MstItemRecipe.producedAmount, Play.ItemAmount(lineup.mstItemId));
		Assert.Equal(held - ingredient.amount, Play.ItemAmount(ingredient.mstItemId));
	}

	// The ship sent off from the harbor's window and called back from the voyage countdown costs the
	// crystals the countdown showed, on the server as on the HUD
	[Fact]
	public void ShipCalledBackCostsTheCountdownsCrystals()
	{
		Play.Home();
		var harbor = UnityEngine.Object.FindObjectOfType<HarborFacility>();
		harbor.OnTap(true);
		Play.CloseSupplementalTutorial();
		Assert.True(Play.Until(() => Play.Shown<HarborWindow>() != null));
		Play.Shown<HarborWindow>().OnLeaveButton();
		Play.Shown<ConfirmDialog>().OnOKButtonClicked();
		Assert.True(Play.Until(() => Play.Shown<HarborWindow>() == null));
		harbor.OnTap(true);
		Assert.True(Play.Until(() => Play.Shown<RemainingTime>() != null));
		int crystal = Game.User.Crystal;
		int price = int.Parse(Play.Field<UILabel>(Play.Shown<RemainingTime>(), "amountLabel").text);

		Play.Shown<RemainingTime>().OnShortenButton();
		Play.Shown<UseDiamondWindow>().OnOKButtonClicked();

		Assert.True(Play.Until(() => Game.User.Crystal == crystal - price));
		Assert.True(price > 0);
		Assert.Equal(crystal - price, Play.ReloadUser().status.crystal);
	}

	// Calling the ship in early for crystals brings a fresh lineup
	[Fact]
	public void ShipCalledInEarlyRestocksTheLineup()
	{
		Play.Veteran();
		var lineup = LoadHarbor().First(l => l.IsCrystalTrade);
		bool traded = false;
		lineup.TradeByCrystal(at => traded = true);
		Assert.True(Play.Until(() => traded));
		Assert.True(LoadHarbor().First(l => l.id == lineup.id).soldout);

		GameTime? operationalAt = null;
		CostumePatternLineupModel.ShipForceEnter(at => operationalAt = at);
		Assert.True(Play.Until(() => operationalAt != null));

		Assert.All(LoadHarbor(), l => Assert.False(l.soldout));
	}

	// An explorer picked at the mountain sets out, is called back for crystals, and its find is collected by
	// tapping the mountain, with its experience, which the server keeps as the HUD shows it
	[Fact]
	public void ExplorerCalledBackBringsTheMountainsFind()
	{
		Play.Home();
		int crystal = Play.ReloadUser().status.crystal;
		var mountain = UnityEngine.Object.FindObjectOfType<ExplorationFacility>();
		var finds = MstItemRecipe.FindAllRecipeByFacilityID(mountain.Model.mstFacilityId).Select(r => r.productId).Distinct().ToArray();
		Func<int> found = () => finds.Sum(id => Play.ItemAmount(id));
		mountain.OnTap(true);
		Assert.True(Play.Until(() => Play.Shown<AvatarSelectItem>(i => i.avatar != null && i.avatar.name == "Arthur") != null));

		Play.Shown<AvatarSelectItem>(i => i.avatar.name == "Arthur").OnTap();
		Play.Shown<ExplorerSelectWindow>().OnDecideButtonTap();
		Assert.True(Play.Until(() => Play.Shown<ExplorationWindow>() != null));
		int held = found();
		Play.Shown<ExplorationWindow>().OnOKButtonClicked();
		Assert.True(Play.Until(() => Play.Shown<ExplorationWindow>() == null && Play.IngameState() == "Normal"));
		mountain.OnTap(true);
		Assert.True(Play.Until(() => Play.Shown<RemainingTime>() != null));
		Play.Shown<RemainingTime>().OnShortenButton();
		Play.Shown<UseDiamondWindow>().OnOKButtonClicked();
		Assert.True(Play.Until(() => Play.Shown<FacilityProduct>(f => f.transform.IsChildOf(mountain.transform)) != null, 30));
		int exp = Game.User.ExpPoint;
		mountain.OnTap(true);

		Assert.True(Play.Until(() => !mountain.Model.explorers[0].IsExistObtainItem));
		Assert.True(Play.Until(() => found() > held));
		var user = Play.ReloadUser();
		Assert.True(user.status.crystal < crystal);
		Assert.True(user.status.expPoint > exp);
		Assert.Equal(Game.User.ExpPoint, user.status.expPoint);
	}

	// Explorers given more tools than are held meet the shortage dialog; the missing tool bought with
	// crystals, they set out, every tool held used and only the rest paid for
	[Fact]
	public void ExplorersShortOfToolsSetOutWithTheRestBoughtForCrystals()
	{
		Play.Home();
		int crystal = Play.ReloadUser().status.crystal;
		var mountain = UnityEngine.Object.FindObjectOfType<ExplorationFacility>();
		int tool = FacilityModel.Explorer.ToolItemId(mountain.Model.mstFacilityId);
		int tools = Play.ItemAmount(tool);
		mountain.OnTap(true);
		Assert.True(Play.Until(() => Play.Shown<ExplorerSelectItem>() != null));
		foreach (var item in UnityEngine.Object.FindObjectsOfType<ExplorerSelectItem>().Take(tools + 1)) item.OnCheckBox();
		Play.Shown<ExplorerSelectWindow>().OnDecideButtonTap();
		Assert.True(Play.Until(() => Play.Shown<ExplorationWindow>() != null));
		Play.Shown<ExplorationWindow>().OnOKButtonClicked();
		Assert.True(Play.Until(() => Play.Shown<ShortageItemDialog>() != null));
		Play.Shown<ShortageItemDialog>().OnOKButtonClicked();

		Assert.True(Play.Until(() => mountain.Model.explorers.Count(e => e.useTool && e.id != null) == tools + 1));
		Assert.Equal(0, Play.ItemAmount(tool));
		Assert.Equal(crystal - MstItem.FindByID(tool).crystal, Play.ReloadUser().status.crystal);
	}

	// A letter's present is received once, and the letter can then be thrown away
	[Fact]
	public void LetterPresentIsReceivedOnceAndTheLetterDeleted()
	{
		Play.Veteran();
		var letter = LoadLetters().First(l => !l.read && l.mstItemId != null);
		int held = Play.ItemAmount(letter.mstItemId.Value);

		LetterModel opened = null;
		letter.Receive(l => opened = l);
		Assert.True(Play.Until(() => opened != null));
		LetterModel again = null;
		letter.Receive(l => again = l);
		Assert.True(Play.Until(() => again != null));
		Assert.Equal(held + letter.mstItemAmount.Value, Play.ItemAmount(letter.mstItemId.Value));
		Assert.True(opened.read);
		Assert.Equal(0, Play.ReloadUser().popularity.unreadLetterCount);
		bool deleted = false;
		letter.Destroy(() => deleted = true);
		Assert.True(Play.Until(() => deleted));

		Assert.DoesNotContain(LoadLetters(), l => l.id == letter.id);
	}
}
