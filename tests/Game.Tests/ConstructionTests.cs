using System.Linq;
using UniRx;
using UnityEngine;
using Xunit;

// Building the town: opening land, constructing, moving and storing facilities, read
// back from the server through the program's own models.
public class ConstructionTests
{
	static GameController Game { get { return SingletonBehaviour<GameController>.Instance; } }

	static TappedLandModel[] Lands()
	{
		TappedLandModel[] lands = null;
		TappedLandModel.Index().Subscribe(list => lands = list);
		Assert.True(Play.Until(() => lands != null));
		return lands;
	}

	// A locked land's block on the field.
	static UntappedLandBlock Block(int landId)
	{
		UntappedLandBlock block = null;
		Assert.True(Play.Until(() => (block = UnityEngine.Object.FindObjectsOfType<UntappedLandBlock>().FirstOrDefault(b => b.MstUntappedLand.id == landId)) != null));
		return block;
	}

	// Tap the block, OK in its window: the land opens with the required items and its block goes.
	static void OpenWithItems(int landId)
	{
		var block = Block(landId);
		block.OnTap(true);
		FarmTests.Shown<TappedLandWindow>().OnOKButtonClicked();
		var required = Mst.Instance.mstUntappedLandSetting.requiredItems;
		Assert.True(Play.Until(() => block == null && required.All(item => Game.Items.FindByMstID(item.mstItemId).amount == 0)));
	}

	// Expand the territory with the required items; a land that no open land adjoins is refused with a notice
	[Fact]
	public void ALandOpenedWithItsItemsStaysOpen()
	{
		Play.Home();
		int rankPoint = Game.User.RankPoint;

		Block(3).OnTap(true);
		Assert.Equal("UntappedLandCantTappedMessage", Play.Field<UILabel>(FarmTests.Shown<FieldMessage>(), "label").text);
		Assert.Null(Play.Shown<TappedLandWindow>());
		OpenWithItems(2);

		Assert.Contains(Lands(), land => land.landId == 2);
		var after = FarmTests.Reload();
		Assert.All(Mst.Instance.mstUntappedLandSetting.requiredItems, item => Assert.Equal(0, after.items.FindByMstID(item.mstItemId).amount));
		Assert.Equal(rankPoint + MstUntappedLandSetting.obtainRankPoint, after.user.RankPoint);
	}

	// With the items used up, the next land's window offers the shortage for crystals
	[Fact]
	public void ALandOpenedWithoutItsItemsCostsTheirPriceInCrystals()
	{
		Play.Home();
		OpenWithItems(2);
		int crystals = Game.User.Crystal;
		int price = Mst.Instance.mstUntappedLandSetting.requiredItems.Sum(item => item.amount * item.MstItem.crystal);

		Block(3).OnTap(true);
		FarmTests.Shown<TappedLandWindow>().OnOKButtonClicked();
		FarmTests.Shown<ShortageItemDialog>().OnOKButtonClicked();

		Assert.True(Play.Until(() => Game.User.Crystal == crystals - price));
		Assert.Contains(Lands(), land => land.landId == 3);
		Assert.Equal(crystals - price, FarmTests.Reload().user.Crystal);
	}

	// The bakery built by a worker (its tap and the avatar picker), sped up with crystals (the constructing
	// view's shorten button) and opened by a tap, which brings its 10 rank points; signing in again keeps them
	[Fact]
	public void ABakeryBuiltByAWorkerAndSpedUpIsOpened()
	{
		Play.Home();
		var bakery = FarmTests.Facility(2033);
		int crystals = Game.User.Crystal;
		Play.Command("tap ConstructionFacility(Clone)", () => Play.Shown<AvatarSelectWindow>() != null);
		FarmTests.ChooseWorker(() => bakery.ConstructionStatus == FacilityModel.Construction.Status.Constructing);

		Play.Command("tap ConstructionFacility(Clone)", () => Play.Shown<ConstructingView>() != null);
		Play.Command("send ConstructingView(Clone) OnShortenButtonTap", () => Play.Shown<UseDiamondWindow>() != null);
		Play.Command("send UseDiamondWindow(Clone) OnOKButtonClicked", () => bakery.ConstructionStatus == FacilityModel.Construction.Status.Completed);
		Play.Command("tap ConstructionFacility(Clone)", () => Play.Hud("rankPointLabel") == "10");

		Assert.True(FarmTests.Reload().facilities.First(f => f.id == 2033).activated);
		Assert.True(Game.User.Crystal < crystals);
		Play.SignInAgainKeepsTheHud();
	}

	// Move and rotate a facility (a long press opens its transfer, a drag moves it, turn and OK)
	[Fact]
	public void AMovedAndTurnedBenchStaysWhereItWasPut()
	{
		Play.Home();
		Play.Command("press DecorationFacility(Clone)", () => Play.Shown<TransferUI>() != null);
		var bench = Play.Shown<TransferUI>().Facility.Model;
		int u = bench.U, v = bench.V;
		var direction = bench.direction;

		Play.Command("drag DecorationFacility(Clone) -> Avatars/FamilyHead");
		Play.Command("send Transfer(Clone) OnAngleChange");
		Play.Command("send Transfer(Clone) OnMoveEnd", () => Play.Shown<TransferUI>() == null);

		FacilityModel moved = null;
		Assert.True(Play.Until(() => (moved = FarmTests.Reload().facilities.First(f => f.id == bench.id)).direction != direction));
		Assert.NotEqual((u, v), (moved.U, moved.V));
		Assert.Equal((bench.U, bench.V), (moved.U, moved.V));
	}

	// Put a decoration back in storage, and set it out again
	[Fact]
	public void AStoredBenchIsKeptUnsetAndCanBeSetOutAgain()
	{
		Play.Veteran();
		var bench = FarmTests.Facility(2041);

		FarmTests.Wait(done => bench.Unset(done));

		var stored = FarmTests.Reload().facilities;
		Assert.Same(stored.First(f => f.id == 2041), stored.FindUnset(bench.mstFacilityId));
		bench.SetTransform(44, 52, FacilityModel.Direction.Back);
		FarmTests.Wait(done => bench.Set(done));
		var setOut = FarmTests.Reload().facilities.First(f => f.id == 2041);
		Assert.False(setOut.IsUnseted);
		Assert.Equal(44, setOut.U);
		Assert.Equal(52, setOut.V);
	}
}
