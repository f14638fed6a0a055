using System;
using System.Linq;
using UniRx;
using UnityEngine;
using Xunit;

// Farm and production (jobs 44-50, 54): what the field objects and their windows ask of the models,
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

	// Job 44: plant and harvest fields
	[Fact]
	public void APlantedFieldGrowsAndItsHarvestGoesToTheSilo()
	{
		Play.Veteran();
		var que = Que();
		var slot = Facility(2021).slots[0];

		Wait(done => Start(que, slot, 1, done));
		Assert.True(slot.IsUtilizing);
		Assert.Equal(1, SlotOf(Reload(), slot.id.Value).mstItemRecipeId);

		Wait(done => slot.Complete(que, done));
		Wait(done => slot.Collect(que, done));

		var after = Reload();
		Assert.True(SlotOf(after, slot.id.Value).IsWating);
		// 20 wheat, one sown, two reaped.
		Assert.Equal(21, after.items.FindByMstID(1).amount);
		Assert.Equal(Game.User.ExpPoint + 1, after.user.ExpPoint);
	}

	// Job 45: stock farm, feed the animals and collect
	[Fact]
	public void BothChickensFedTogetherLayAnEggEach()
	{
		Play.Veteran();
		var que = Que();
		var coop = Facility(2031);
		int fed = 0;

		foreach (var slot in coop.slots)
		{
			Start(que, slot, 4, () => fed++);
		}
		Assert.True(Play.Until(() => fed == 2));

		var feeding = Reload();
		Assert.All(coop.slots, s => Assert.Equal(4, SlotOf(feeding, s.id.Value).mstItemRecipeId));
		Assert.Equal(4, feeding.items.FindByMstID(11).amount);

		int laid = 0;
		foreach (var slot in coop.slots)
		{
			slot.Complete(que, () => laid++);
		}
		Assert.True(Play.Until(() => laid == 2));
		foreach (var slot in coop.slots)
		{
			slot.Collect(que, () => laid++);
		}
		Assert.True(Play.Until(() => laid == 4));

		var after = Reload();
		Assert.Equal(6, after.items.FindByMstID(12).amount);
		Assert.All(coop.slots, s => Assert.True(SlotOf(after, s.id.Value).IsWating));
	}

	// Job 46: manufacture items (the feed mill)
	[Fact]
	public void TheMillsFinishedFeedIsCollectedAndTheNextBatchUsesBothGrains()
	{
		Play.Veteran();
		var que = Que();
		var mill = Facility(2032);
		var finished = mill.slots[0];
		Assert.True(finished.IsUtilizing && finished.endAt <= GameTime.Now);

		// The slot's timer has run out since the last visit: it is completed, then a tap collects it.
		Wait(done => finished.Complete(que, done));
		Wait(done => finished.Collect(que, done));
		Wait(done => Start(que, mill.slots[1], 3, done));

		var after = Reload();
		Assert.True(SlotOf(after, finished.id.Value).IsWating);
		Assert.True(SlotOf(after, mill.slots[1].id.Value).IsUtilizing);
		Assert.Equal(6 + 3, after.items.FindByMstID(11).amount);
		Assert.Equal(20 - 2, after.items.FindByMstID(1).amount);
		Assert.Equal(12 - 1, after.items.FindByMstID(2).amount);
	}

	// Job 47: sew costumes in the apparel workshop
	[Fact]
	public void ASewnShirtInTheChosenColourJoinsTheCostumes()
	{
		Play.Veteran();
		var que = Que();
		var slot = Facility(2010).slots[0];

		slot.MstItemRecipe = MstItemRecipe.FindByID(8);
		Wait(done => slot.CostumeUtilize(Worker(), 8, 3, done));
		var sewing = Reload();
		Assert.Equal(3, SlotOf(sewing, slot.id.Value).supplement.mstCostumeColorId);
		Assert.Equal(0, sewing.items.FindByMstID(61).amount);

		Wait(done => slot.Complete(que, done));
		Wait(done => slot.Collect(que, done));

		Assert.Equal(1, Reload().costumes.Amount(3, 3));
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

	// Job 48: speed up production with crystals (tap the busy mill, its batch's countdown's shorten button, OK)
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

	// Job 48: a shortening that the crystals do not cover offers the crystal shop and changes nothing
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

	// Job 48: alchemize, sewing with a pattern the player no longer has (the shortage dialog)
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

	// Job 49: fruit trees, ripen with crystals (tap the tree, its countdown's shorten button, OK) and pick the fruit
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
		tree.OnTap(true);
		var basket = Shown<BasketDialog>();
		foreach (var slot in tree.Slots)
		{
			Assert.True(basket.OnSelect(slot.gameObject));
		}
		Assert.True(Play.Until(() => Reload().items.FindByMstID(14).amount == 3 + 4 * 2));

		var after = Reload();
		Assert.True(price > 0);
		Assert.Equal(crystals - price, after.user.Crystal);
		var grown = after.facilities.First(f => f.id == 2034);
		Assert.Equal(4, grown.totalCollected);
		Assert.All(grown.slots, s => Assert.True(s.IsUtilizing));
	}

	// Job 49: chop down a withered tree with the tool its drop names
	[Fact]
	public void AWitheredTreeIsFelledWithAnAxeForItsDrop()
	{
		Play.Veteran();
		var tree = Facility(2035);
		Assert.True(tree.IsWithered);
		int axes = Game.Items.FindByMstID(tree.Drop.requiredMstItemId).amount;
		int drops = Game.Items.FindByMstID(tree.Drop.mstItemId.Value).amount;

		Wait(done => tree.ChopDown(done, conflict => { }));

		var after = Reload();
		Assert.DoesNotContain(after.facilities, f => f.id == 2035);
		Assert.Equal(axes - 1, after.items.FindByMstID(tree.Drop.requiredMstItemId).amount);
		Assert.Equal(drops + 1, after.items.FindByMstID(tree.Drop.mstItemId.Value).amount);
		Assert.Equal(Game.User.ExpPoint + FacilityModel.DESTROY_GAIN_EXP_POINT, after.user.ExpPoint);
	}

	// Job 49: a tree that is already gone answers the chop with a conflict, and reads as felled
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

	// Job 50: remove an obstacle with its tool
	[Fact]
	public void AnObstacleClearedWithItsToolGivesItsDropAndStaysCleared()
	{
		Play.Veteran();
		var obstacle = Mst.Instance.mstObstacle.First(o => o.category == ObstacleCategory.BroadleafTree);
		int tools = Game.Items.FindByMstID(obstacle.mstItemId).amount;
		RemovedObstacleModel removed = null;

		RemovedObstacleModel.Remove(obstacle, m => removed = m);

		Assert.True(Play.Until(() => removed != null));
		Assert.Equal(obstacle.id, removed.mstObstacleId);
		var drop = MstObstacleDrop.FindByID(removed.mstObstacleDropId.Value);
		var after = Reload();
		Assert.Equal(tools - 1, after.items.FindByMstID(obstacle.mstItemId).amount);
		Assert.Equal(Game.Items.FindByMstID(drop.mstItemId.Value).amount + 1, after.items.FindByMstID(drop.mstItemId.Value).amount);
		Assert.Equal(Game.User.RankPoint + FacilityModel.DESTROY_GAIN_RANK_POINT, after.user.RankPoint);
		RemovedObstacleModel[] cleared = null;
		RemovedObstacleModel.Index().Subscribe(list => cleared = list);
		Assert.True(Play.Until(() => cleared != null));
		Assert.Contains(cleared, o => o.mstObstacleId == obstacle.id);
	}

	// Job 50: remove a grown weed, paid with crystals as WeedObject does when no tool is held
	[Fact]
	public void AWeedRemovedWithCrystalsGivesItsDropAndGrowsAgainLater()
	{
		Play.Veteran();
		WeedModel[] weeds = null;
		WeedModel.Index().Subscribe(list => weeds = list);
		Assert.True(Play.Until(() => weeds != null));
		var weed = weeds.First(w => w.posU.HasValue);
		var drop = MstObstacleDrop.FindByID(weed.mstObstacleDropId);
		int price = Mst.Instance.mstConfig.prices.obstacleRemoveCost;
		int crystals = Game.User.Crystal;
		WeedModel regrowing = null;

		var window = UseDiamondWindow.Generate("", price, "OK", "Cancel");
		window.onUseCrystal = apply => weed.AlchemizeRemove(m => { regrowing = m; apply(price, Vector3.zero); });
		window.OnOKButtonClicked();

		Assert.True(Play.Until(() => regrowing != null));
		Assert.Equal(crystals - price, Game.User.Crystal);
		Assert.Null(regrowing.posU);
		Assert.True(GameTime.Parse(regrowing.growAt) > GameTime.Now);
		var after = Reload();
		Assert.Equal(crystals - price, after.user.Crystal);
		Assert.Equal(Game.User.Money + drop.money.Value, after.user.Money);
	}

	// Job 54: expand the barn (tap the barn, its window's expand button, the extension window's confirm)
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

	// Job 54: a full barn refuses a harvest that the silo or an expanded barn would take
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
}
