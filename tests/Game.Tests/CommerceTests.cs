using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Xunit;

// Orders and commerce (jobs 55-63): the order board and its truck, the princess's orders, order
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

	// Job 55: deliver an order by truck, then collect the truck's reward
	[Fact]
	public void DeliveredOrderUsesItsGoodsAndTheTruckBringsItsMoney()
	{
		Play.Veteran();
		var order = LoadOrders().First(o => !o.IsPrincessOrder && o.IsEnabled && o.IsPossible(Game.Items));
		var required = order.mstOrder.requiredItems[0];
		int held = Play.ItemAmount(required.mstItemId);
		int money = Game.User.status.money;

		OrderModel next = null;
		order.Complete(m => next = m);
		Assert.True(Play.Until(() => next != null));
		bool received = false;
		OrderModel.Receive(() => received = true);
		Assert.True(Play.Until(() => received));

		Assert.Equal(order.number, next.number);
		Assert.False(next.IsEnabled);
		Assert.Equal(held - required.amount, Play.ItemAmount(required.mstItemId));
		Assert.Equal(money + order.mstOrder.money, Play.ReloadUser().status.money);
	}

	// Job 55: an order thrown in the dust box is replaced by another one in its slot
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

	// Job 56: the princess's order is activated, delivered, and its reward raises the rank points
	[Fact]
	public void DeliveredPrincessOrderRewardsRankPoints()
	{
		Play.Veteran();
		PrincessOrderModel order = null;
		PrincessOrderModel.Create(m => order = m);
		Assert.True(Play.Until(() => order != null));
		int rankPoint = Game.User.status.rankPoint;

		bool activated = false;
		order.Activate(() => activated = true);
		Assert.True(Play.Until(() => activated));
		Assert.True(order.IsEnabled);
		OrderModel next = null;
		order.Complete(m => next = m);
		Assert.True(Play.Until(() => next != null));
		PrincessOrderModel.GainedReward? reward = null;
		PrincessOrderModel.Reward(r => reward = r);
		Assert.True(Play.Until(() => reward != null));

		Assert.True(next.IsPrincessOrder);
		Assert.Equal(PrincessOrderModel.States.Ready, ((PrincessOrderModel)next).princessOrderState);
		Assert.Equal(order.GainedRankPoint(Game.User.status.rankLevel), reward.Value.rankPoint);
		Assert.True(reward.Value.rankPoint > 0);
		Assert.Equal(rankPoint + reward.Value.rankPoint, Play.ReloadUser().status.rankPoint);
	}

	// Job 57: a crystal-locked slot of the board is bought open and gets an order (OrderBoardWindow's lock button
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

	// Job 58: goods put out in the kiosk leave the barn; a basket sold meanwhile gives its takings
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

	// Job 58: buying from a neighbour's kiosk brings the goods for the money; goods sold are gone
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

	// Job 59: an avatar goes shopping with the free cart, is called back, and the goods are collected
	[Fact]
	public void ShoppingCartBringsBackTheGoodsPaidFor()
	{
		Play.Veteran();
		var cart = LoadCarts()[0];
		var avatar = Game.Avatars.First(a => a.name == "Beth");
		var product = MstProduct.FindById(3);
		int money = Game.User.status.money;
		int crystal = Game.User.status.crystal;
		int held = Play.ItemAmount(product.productId);

		bool rented = false;
		cart.FreeRental(RentalCartCourse.Free(cart), () => rented = true);
		Assert.True(Play.Until(() => rented));
		bool gone = false;
		cart.GoCart(avatar, product.id, 3, null, () => gone = true);
		Assert.True(Play.Until(() => gone));
		Assert.True(LoadCarts()[0].IsShopping);
		bool back = false;
		cart.ChopTime(() => back = true);
		Assert.True(Play.Until(() => back));
		Assert.True(LoadCarts()[0].IsPurchased);
		bool collected = false;
		cart.Collect(() => collected = true);
		Assert.True(Play.Until(() => collected));

		Assert.True(LoadCarts()[0].IsGoToShopping);
		Assert.True(LoadCarts()[0].IsRented);
		Assert.Equal(held + 3, Play.ItemAmount(product.productId));
		var user = Play.ReloadUser();
		Assert.Equal(money - product.kioskDefaultMoney * 3, user.status.money);
		Assert.True(user.status.crystal < crystal);
	}

	// Job 60: a neighbour's shopper visiting the town buys goods from the player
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

	// Job 61: a costume pattern is traded from the ship for goods (tap the harbor, the window's trade button, OK)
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

	// Job 61: calling the ship in early for crystals brings a fresh lineup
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

	// Job 62: explorers set out on the mountain, are called back, and bring back what they found
	[Fact]
	public void ExplorersBringBackTheMountainsFind()
	{
		Play.Veteran();
		var mountain = Game.Facilities.First(f => f.Mst.category == FacilityCategory.Mountain);
		// The Ingame scene's facility manager knows the town's facilities; explorers time their trip by it.
		SingletonBehaviour<FacilityManager>.Instance.facilityCollection.Add(mountain);
		var avatar = Game.Avatars.First(a => a.name == "Arthur");
		var explorer = new FacilityModel.Explorer { avatarId = avatar.id.Value, facilityId = mountain.id.Value };
		var recipe = MstItemRecipe.FindAllRecipeByFacilityID(mountain.mstFacilityId)[0];
		int held = Play.ItemAmount(recipe.productId);
		int crystal = Game.User.status.crystal;

		List<FacilityModel.Explorer> sent = null;
		mountain.CreateExplorers(new List<FacilityModel.Explorer> { explorer }, false, models => sent = models);
		Assert.True(Play.Until(() => sent != null));
		Assert.False(LoadFacility(mountain.id.Value).explorers[0].IsReturn);
		bool returned = false;
		mountain.ForceReturnExplorers(() => returned = true);
		Assert.True(Play.Until(() => returned));
		bool completed = false;
		mountain.CompleteExplorers(() => completed = true);
		Assert.True(Play.Until(() => completed));
		explorer.id = sent[0].id;
		explorer.mstItemRecipeId = sent[0].mstItemRecipeId;
		bool collected = false;
		explorer.CollectObtainItem(() => collected = true);
		Assert.True(Play.Until(() => collected));

		Assert.Equal(held + recipe.producedAmount, Play.ItemAmount(recipe.productId));
		Assert.True(Play.ReloadUser().status.crystal < crystal);
	}

	// Job 63: a letter's present is received once, and the letter can then be thrown away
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
