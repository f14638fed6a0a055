using System;
using System.Linq;
using UniRx;
using UnityEngine;
using Xunit;

// Farm and production: what the field objects and their windows ask of the models,
// read back from the server through the program's own models.
public class FarmTests
{
	internal static GameController Game { get { return SingletonBehaviour<GameController>.Instance; } }

	internal static FacilityModel Facility(int id)
	{
		return Game.Facilities.First(f => f.id == id);
	}

	// Arthur, the head of the veteran's family, works the town.
	internal static AvatarModel Worker()
	{
		return Game.Avatars.FindByID(1001);
	}

	// FacilityManager makes one of these for the Ingame scene; the slots batch their requests in it.
	internal static SlotRequestQue Que()
	{
		return new GameObject("SlotRequestQue").AddComponent<SlotRequestQue>();
	}

	// The player's whole state as the server now has it, through the model the game signs in with.
	internal static ModernizeModel Reload()
	{
		ModernizeModel reloaded = null;
		ModernizeModel.Load(m => reloaded = m);
		Assert.True(Play.Until(() => reloaded != null));
		return reloaded;
	}

	static FacilitySlotModel SlotOf(ModernizeModel state, int slotId)
	{
		return state.facilities.SelectMany(f => f.slots).First(s => s.id == slotId);
	}

	// A slot is set to the recipe and started, as FacilitySlot.Utilize does.
	static void Start(SlotRequestQue que, FacilitySlotModel slot, int recipeId, Action onSuccess)
	{
		slot.MstItemRecipe = MstItemRecipe.FindByID(recipeId);
		slot.Utilize(que, Worker(), recipeId, onSuccess);
	}

	internal static void Wait(Action<Action> request)
	{
		bool done = false;
		request(() => done = true);
		Assert.True(Play.Until(() => done));
	}

	internal static T Shown<T>() where T : Component
	{
		T found = null;
		Assert.True(Play.Until(() => (found = UnityEngine.Object.FindObjectOfType<T>()) != null, 5));
		return found;
	}

	// Plant and harvest fields: the seed dragged from the seed dialog onto the field, the grown field
	// shortened with crystals, the sickle dragged over it
	[Fact]
	public void AFieldSownAndReapedByDragFillsTheSilo()
	{
		Play.Home();
		var field = UnityEngine.Object.FindObjectsOfType<PlowFieldFacility>()[0];
		Play.Command("tap PlowFieldFacility(Clone)", () => Play.Shown<AvatarSelectWindow>() != null);
		ChooseWorker(() => Play.Shown<ItemChooseDialog>() != null);

		Play.Command("drag 0001_0001 -> PlowFieldFacility(Clone)", () => field.FacilitySlot.IsUtilizing);
		Assert.True(Play.Until(() => SlotOf(Reload(), field.Model.slots[0].id.Value).mstItemRecipeId == 1));
		Shorten("tap PlowFieldFacility(Clone)", () => field.FacilitySlot.IsCompleted);
		Play.Command("tap PlowFieldFacility(Clone)", () => Play.Shown<SickleDialog>() != null);
		Play.Command("drag SickleDialog(Clone)/CollectContent -> PlowFieldFacility(Clone)", () => field.FacilitySlot.IsWating);

		var after = Reload();
		// 20 wheat, one sown, two reaped.
		Assert.True(Play.Until(() => (after = Reload()).items.FindByMstID(1).amount == 21));
		Assert.True(SlotOf(after, field.Model.slots[0].id.Value).IsWating);
	}

	// Stock farm: the feed dragged over both chickens, one shortened with crystals and collected by a tap
	[Fact]
	public void BothChickensFedByDragAndOneCollectedLaysAnEgg()
	{
		Play.Home();
		var coop = Facility(2031);
		Play.Command("tap StockFarmFacility(Clone)", () => Play.Shown<AvatarSelectWindow>() != null);
		ChooseWorker(() => Play.Shown<ItemChooseDialog>() != null);

		Play.Command("drag 0001_0004 -> StockSlot(Clone) -> StockSlot(Clone)#2", () => coop.slots.All(s => s.IsUtilizing));
		ModernizeModel feeding = null;
		Assert.True(Play.Until(() => (feeding = Reload()).items.FindByMstID(11).amount == 4));
		Assert.All(coop.slots, s => Assert.Equal(4, SlotOf(feeding, s.id.Value).mstItemRecipeId));
		Shorten("tap StockSlot(Clone)", () => coop.slots[0].IsCompleted);
		Play.Command("tap StockFarmFacility(Clone)", () => coop.slots[0].IsWating);

		Assert.True(Play.Until(() => Reload().items.FindByMstID(12).amount == 5));
	}

	// Manufacture items (the feed mill): a tap collects the finished batch, the recipe dragged onto the
	// mill's stock starts the next
	[Fact]
	public void TheMillsFinishedFeedIsCollectedAndTheNextBatchUsesBothGrains()
	{
		Play.Home();
		var mill = Facility(2032);
		var finished = mill.slots[0];

		Play.Command("tap ManufacturerFacility(Clone)", () => finished.IsWating);
		Play.Command("tap ManufacturerFacility(Clone)", () => Play.Shown<AvatarSelectWindow>() != null);
		ChooseWorker(() => Play.Shown<ProduceItemChooseDialog>() != null);
		Play.Command("drag 0001_0003 -> ProduceItemChooseDialog(Clone)/UIGrid#2/0000", () => mill.slots.Any(s => s.IsUtilizing));

		ModernizeModel after = null;
		Assert.True(Play.Until(() => (after = Reload()).items.FindByMstID(1).amount == 20 - 2));
		Assert.Equal(3, after.facilities.First(f => f.id == 2032).slots.Single(s => s.IsUtilizing).mstItemRecipeId);
		Assert.Equal(6 + 3, after.items.FindByMstID(11).amount);
		Assert.Equal(12 - 1, after.items.FindByMstID(2).amount);
	}

	// Sew costumes in the apparel workshop: a shirt's colour dragged onto a seat
	[Fact]
	public void AShirtDraggedOntoASeatIsSewnAndJoinsTheCostumes()
	{
		Play.Home();
		var slot = Facility(2010).slots[0];
		Play.Command("tap ApparelFacility(Clone)");
		Play.CloseSupplementalTutorial();
		Assert.True(Play.Until(() => Play.Shown<AvatarSelectWindow>() != null));
		ChooseWorker(() => Play.Shown<ApparelDialog>() != null);
		Play.Command("send ApparelDialog(Clone)/UIGrid#2/0003 OnTap", () => Play.Shown<ApparelWorkshopItem>() != null);

		Play.Command("drag ApparelDialog(Clone)/UIGrid#2/3#2 -> ApparelDialog(Clone)/UIGrid/0000", () => slot.IsUtilizing);
		ModernizeModel sewing = null;
		Assert.True(Play.Until(() => SlotOf(sewing = Reload(), slot.id.Value).mstItemRecipeId == 8));
		Assert.Equal(0, sewing.items.FindByMstID(61).amount);
		int color = (int)SlotOf(sewing, slot.id.Value).supplement.mstCostumeColorId;
		Shorten(null, () => slot.IsCompleted);
		Play.Command("tap ApparelFacility(Clone)", () => slot.IsWating);

		Assert.True(Play.Until(() => Reload().costumes.Amount(3, color) == 1));
	}

	// The veteran at home: a tap on the mill collects its finished feed, and a batch dropped on its produce dialog
	// (ProduceItemChooseDialog.OnItemRelease) starts in the free slot; the next tap opens the dialog with its countdown.
	static ManufacturerFacility BusyMill()
	{
		Play.Home();
		var mill = OnField<ManufacturerFacility>(2032);
		mill.OnTap(true);
		Assert.True(Play.Until(() => SlotOf(Reload(), mill.Model.slots[0].id.Value).IsWating));
		var free = mill.Slots.First(s => s.IsWating);
		bool started = false;
		free.OnUtilizeSuccess = () => started = true;
		Assert.True(free.Utilize(MstItemRecipe.FindByID(3), Worker(), null));
		Assert.True(Play.Until(() => started));
		mill.OnTap(true);
		return mill;
	}

	// The facility's object on the field.
	static T OnField<T>(int facilityId) where T : FacilityBase
	{
		return UnityEngine.Object.FindObjectsOfType<T>().Single(f => f.Model.id == facilityId);
	}

	// The countdown of a tapped tooltip, and the crystals its shorten button asks.
	static RemainingTime Countdown(out int price)
	{
		var countdown = Shown<RemainingTime>();
		price = int.Parse(Play.Field<UILabel>(countdown, "amountLabel").text);
		return countdown;
	}


	// A worker chosen in the avatar select window (its first), as the player taps and decides.
	internal static void ChooseWorker(Func<bool> dialogShown)
	{
		Assert.True(Play.Until(() => GameObject.Find("0000_itemPrefab(Clone)") != null));
		Play.Command("tap 0000_itemPrefab(Clone)");
		Play.Command("send AvatarSelectWindow(Clone) OnDecideButton", dialogShown);
	}

	// A tap that shows a countdown (none for one already shown), its shorten button and OK, until done() holds.
	static void Shorten(string tap, Func<bool> done, string countdown = "RemainingTime(Clone)")
	{
		if (tap != null)
		{
			Play.Command(tap, () => Play.Shown<RemainingTime>() != null);
		}
		Play.Command("send " + countdown + " OnShortenButton", () => Play.Shown<UseDiamondWindow>() != null);
		Play.Command("send UseDiamondWindow(Clone) OnOKButtonClicked", done);
	}

	// Speed up production with crystals (tap the busy mill, its batch's countdown's shorten button, OK)
	[Fact]
	public void ShorteningABatchCompletesItForItsCrystalPrice()
	{
		var mill = BusyMill();
		var slot = mill.Model.slots.First(s => s.IsUtilizing);
		int crystals = Game.User.Crystal;

		Countdown(out int price).OnShortenButton();
		Shown<UseDiamondWindow>().OnOKButtonClicked();

		Assert.True(Play.Until(() => slot.IsCompleted && Game.User.Crystal == crystals - price));
		Assert.True(price > 0);
		var after = Reload();
		Assert.Equal(crystals - price, after.user.Crystal);
		Assert.True(SlotOf(after, slot.id.Value).IsCompleted);
	}

	// A shortening that the crystals do not cover offers the crystal shop and changes nothing
	[Fact]
	public void ShorteningWithTooFewCrystalsOpensTheCrystalShopInstead()
	{
		var mill = BusyMill();
		var slot = mill.Model.slots.First(s => s.IsUtilizing);
		// The player has spent the crystals.
		Game.User.Crystal = 0;

		Countdown(out int price).OnShortenButton();
		Shown<UseDiamondWindow>().OnOKButtonClicked();

		Shown<DiamondChargeWindow>();
		Assert.False(Play.Until(() => slot.IsCompleted, 1));
		Assert.True(SlotOf(Reload(), slot.id.Value).IsUtilizing);
	}

	// Alchemize, sewing with a pattern the player no longer has (the shortage dialog)
	[Fact]
	public void SewingWithoutThePatternPaysTheShortageInCrystals()
	{
		Play.Veteran();
		var workshop = Facility(2010);
		var recipe = MstItemRecipe.FindByID(8);
		workshop.slots[0].MstItemRecipe = recipe;
		Wait(done => workshop.slots[0].CostumeUtilize(Worker(), 8, 1, done));
		Game.Items.UseItem(61, 1);
		int crystals = Game.User.Crystal;
		var slot = workshop.slots[1];

		slot.MstItemRecipe = recipe;
		var dialog = ShortageItemDialog.Generate("", "OK", "Cancel", recipe);
		// ApparelWorkshopSlot.CostumeAlchemize
		dialog.onUseCrystal = apply => slot.CostumeAlchemize(Worker(), 8, 1, () => apply(dialog.NeedCrystalAmount, Vector3.zero));
		dialog.OnOKButtonClicked();

		// One shirt pattern at 5 crystals.
		Assert.Equal(5, dialog.NeedCrystalAmount);
		Assert.True(Play.Until(() => Game.User.Crystal == crystals - 5));
		var after = Reload();
		Assert.Equal(crystals - 5, after.user.Crystal);
		Assert.Equal(8, SlotOf(after, slot.id.Value).mstItemRecipeId);
	}

	// Fruit trees, ripen with crystals (tap the tree, its countdown's shorten button, OK) and pick the fruit
	// (the basket dragged over each apple)
	[Fact]
	public void ARipenedTreeIsPickedAndBearsAgain()
	{
		Play.Home();
		var tree = OnField<TreeFacility>(2034);
		Assert.All(tree.Model.slots, s => Assert.True(s.IsUtilizing));
		int crystals = Game.User.Crystal;

		tree.OnTap(true);
		Countdown(out int price).OnShortenButton();
		Shown<UseDiamondWindow>().OnOKButtonClicked();
		Assert.True(Play.Until(() => Game.User.Crystal == crystals - price));
		// Ripe, a tap offers the basket, which the player drags over each apple.
		Play.Command("tap TreeFacility(Clone)", () => Play.Shown<BasketDialog>() != null);
		Play.Command("drag BasketDialog(Clone)/CollectContent -> TreeFacility(Clone)/SlotPoint1/TreeSlot(Clone) -> TreeFacility(Clone)/SlotPoint2/TreeSlot(Clone)"
			+ " -> TreeFacility(Clone)/SlotPoint3/TreeSlot(Clone) -> TreeFacility(Clone)/SlotPoint4/TreeSlot(Clone)");
		Assert.True(Play.Until(() => Reload().items.FindByMstID(14).amount == 3 + 4 * 2));

		var after = Reload();
		Assert.True(price > 0);
		Assert.Equal(crystals - price, after.user.Crystal);
		var grown = after.facilities.First(f => f.id == 2034);
		Assert.Equal(4, grown.totalCollected);
		Assert.All(grown.slots, s => Assert.True(s.IsUtilizing));
	}

	// Chop down a withered tree with the tool its drop names (the axe dragged onto the tree)
	[Fact]
	public void AWitheredTreeIsFelledWithAnAxeForItsDrop()
	{
		Play.Home();
		var tree = Facility(2035);
		Assert.True(tree.IsWithered);
		int axes = Game.Items.FindByMstID(tree.Drop.requiredMstItemId).amount;
		int drops = Game.Items.FindByMstID(tree.Drop.mstItemId.Value).amount;
		int exp = Game.User.ExpPoint;

		Play.Command("tap TreeFacility(Clone)#2");
		Play.CloseSupplementalTutorial();
		Assert.True(Play.Until(() => Play.Shown<DestructionDialog>() != null));
		Play.Command("drag DestructionDialog(Clone)/CollectContent -> TreeFacility(Clone)#2");

		ModernizeModel after = null;
		Assert.True(Play.Until(() => !(after = Reload()).facilities.Any(f => f.id == 2035)));
		Assert.Equal(axes - 1, after.items.FindByMstID(tree.Drop.requiredMstItemId).amount);
		Assert.Equal(drops + 1, after.items.FindByMstID(tree.Drop.mstItemId.Value).amount);
		Assert.Equal(exp + FacilityModel.DESTROY_GAIN_EXP_POINT, after.user.ExpPoint);
	}

	// A tree that is already gone answers the chop with a conflict, and reads as felled
	[Fact]
	public void ChoppingATreeThatIsGoneReachesTheConflictHandler()
	{
		Play.Veteran();
		var tree = Facility(2035);
		Wait(done => tree.ChopDown(done, conflict => { }));
		FacilityModel.ChopDownConflict? answer = null;

		tree.ChopDown(() => { }, conflict => answer = conflict);

		Assert.True(Play.Until(() => answer != null));
		Assert.False(string.IsNullOrEmpty(answer.Value.message));
		Assert.True(tree.IsFelled);
		Assert.False(Game.IsError);
	}

	// Remove an obstacle with its tool (tap it, drag the tool from its dialog onto it)
	[Fact]
	public void AnObstacleClearedWithItsToolGivesItsDropAndStaysCleared()
	{
		Play.Home();
		var obstacle = Mst.Instance.mstObstacle.First(o => o.category == ObstacleCategory.BroadleafTree);
		int tools = Game.Items.FindByMstID(obstacle.mstItemId).amount;
		int rank = Game.User.RankPoint;

		Play.Command("tap Obstacles/BroadleafTree(Clone)");
		Play.CloseSupplementalTutorial();
		Assert.True(Play.Until(() => Play.Shown<DestructionDialog>() != null));
		Play.Command("drag DestructionDialog(Clone)/CollectContent -> Obstacles/BroadleafTree(Clone)");

		RemovedObstacleModel[] cleared = null;
		Assert.True(Play.Until(() => { RemovedObstacleModel.Index().Subscribe(list => cleared = list); Play.Until(() => cleared != null); return cleared.Any(o => o.mstObstacleId == obstacle.id); }));
		var after = Reload();
		Assert.Equal(tools - 1, after.items.FindByMstID(obstacle.mstItemId).amount);
		Assert.Equal(rank + FacilityModel.DESTROY_GAIN_RANK_POINT, after.user.RankPoint);
	}

	// Remove a grown weed: its tool (a sickle) dragged onto it, paid with crystals when none is held
	[Fact]
	public void AWeedRemovedWithCrystalsGivesItsDropAndGrowsAgainLater()
	{
		Play.Home();
		var weed = UnityEngine.Object.FindObjectOfType<WeedObject>().MyWeedModel;
		var drop = MstObstacleDrop.FindByID(weed.mstObstacleDropId);
		int price = Mst.Instance.mstConfig.prices.obstacleRemoveCost;
		int crystals = Game.User.Crystal;
		int money = Game.User.Money;

		Play.Command("tap Obstacles/Weed(Clone)");
		Play.CloseSupplementalTutorial();
		Assert.True(Play.Until(() => Play.Shown<DestructionDialog>() != null));
		Play.Command("drag DestructionDialog(Clone)/CollectContent -> Obstacles/Weed(Clone)", () => Play.Shown<UseDiamondWindow>() != null);
		Play.Command("send UseDiamondWindow(Clone) OnOKButtonClicked", () => Game.User.Crystal == crystals - price);

		WeedModel[] weeds = null;
		WeedModel.Index().Subscribe(list => weeds = list);
		Assert.True(Play.Until(() => weeds != null));
		var regrowing = weeds.First(w => w.id == weed.id);
		Assert.Null(regrowing.posU);
		Assert.True(GameTime.Parse(regrowing.growAt) > GameTime.Now);
		var after = Reload();
		Assert.Equal(crystals - price, after.user.Crystal);
		Assert.Equal(money + drop.money.Value, after.user.Money);
	}

	// Expand the barn (tap the barn, its window's expand button, the extension window's confirm)
	[Fact]
	public void ExpandingTheBarnRaisesItsCapacityAndUsesTheMaterials()
	{
		Play.Home();
		var barn = Game.Facilities.Barn;
		int capacity = barn.Capacity;
		var expansion = barn.NextExpansion;
		UnityEngine.Object.FindObjectsOfType<InventoryFacility>().Single(f => f.Model == barn).OnTap(true);
		Play.CloseSupplementalTutorial();

		Shown<BarnWindow>().OnExpandButton();
		Shown<InventoryExtensionWindow>().onExpandButton();
		Shown<ConfirmDialog>().OnOKButtonClicked();

		Assert.True(Play.Until(() => barn.Capacity == capacity + expansion.sizeIncrease && Play.Shown<InventoryExtensionWindow>() == null));
		var after = Reload();
		var reloaded = after.facilities.Barn;
		Assert.Equal(capacity + expansion.sizeIncrease, reloaded.Capacity);
		Assert.Equal(expansion.id + 1, reloaded.NextExpansion.id);
		foreach (var ingredient in expansion.Ingredients)
		{
			Assert.Equal(Game.Items.FindByMstID(ingredient.mstItemId).amount, after.items.FindByMstID(ingredient.mstItemId).amount);
		}
	}

	// A full barn refuses a harvest that the silo or an expanded barn would take
	[Fact]
	public void AFullBarnRefusesEggsUntilItIsExpanded()
	{
		Play.Veteran();
		var items = Game.Items;
		var barn = Game.Facilities.Barn;
		items.ObtainItem(13, barn.Capacity - items.BarnCount());

		Assert.False(items.CanObtain(12, 3));
		Assert.True(items.CanObtain(1, 3));
		Wait(done => barn.Expand(items, done));
		Assert.True(items.CanObtain(12, 3));
	}

	// The costume cabin (tap it, its window's expand button); the veteran holds one Shirt Pattern (61), and the
	// count is of entries (WorkshopCount), the Dress Pattern held at 0 among them
	[Fact]
	public void TheCostumeCabinListsItsPatternsAndItsExpandButtonOpensItsExtension()
	{
		Play.Home();

		Play.Command("tap InventoryFacility(Clone)#3");
		Play.CloseSupplementalTutorial();

		var window = Shown<CostumeCabinWindow>();
		Assert.Equal("Costume Cabin：", Play.Field<UILabel>(window, "titleLabel").text);
		Assert.Equal("2/20", Play.Field<UILabel>(window, "numLabel").text);
		Assert.Equal(new[] { "0061 1" }, window.GetComponentsInChildren<InventoryItem>().Select(i => i.name + " " + Play.Field<UILabel>(i, "amountLabel").text));
		Play.Command("send CostumeCabinWindow(Clone) OnExpandButton", () => Play.Shown<InventoryExtensionWindow>() != null);
		Assert.Equal("[000000]Costume Cabinを[33cc33]25[-]に\n増築します[-]", Play.Field<UILabel>(Play.Shown<InventoryExtensionWindow>(), "messageLabel").text);
	}
}
