using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// Events and competition: the roulette, the balloon event, the business event and the
// rankings board.
public class EventTests
{
	static GameController Game { get { return SingletonBehaviour<GameController>.Instance; } }

	// One spin in the roulette's window: the start button, the crystal prompt's OK, and the result closed, which
	// hands the prize over.
	static OprRoulette.Result Spin(RouletteView view)
	{
		view.Play();
		Play.Shown<UseDiamondWindow>().OnOKButtonClicked();
		Assert.True(Play.Until(() => Play.Shown<RouletteResultView>() != null && !Play.Shown<RouletteResultView>().IsAnimating, 60));
		var result = Play.Field<OprRoulette.Result>(view, "result");
		Play.Shown<RouletteResultView>().OnClick();
		Assert.True(Play.Until(() => Play.Field<OprRoulette.Result>(view, "result") == null));
		return result;
	}

	// The roulette tapped on the field spins in its window: the first spin is discounted, the next costs full
	// price, each wins a decoration that is kept; with too few crystals the spin is refused and the crystal shop opens
	[Fact]
	public void RouletteSpinsWinDecorationsForCrystals()
	{
		Play.Home();
		var roulette = OprRoulette.Current;
		int plays = Game.User.roulette.roulettePlayCount;
		int crystal = Game.User.status.crystal;
		UnityEngine.Object.FindObjectOfType<Roulette>().OnTap(true);
		Assert.True(Play.Until(() => Play.Shown<RouletteView>() != null && Play.Field<UILabel>(Play.Shown<RouletteView>(), "periodLabel").text != ""));
		var view = Play.Shown<RouletteView>();

		var first = Spin(view);
		var second = Spin(view);

		Assert.True(roulette.Discounted(plays));
		Assert.False(roulette.Discounted(plays + 1));
		int spent = roulette.Price(plays) + roulette.Price(plays + 1);
		Assert.Equal(crystal - spent, Game.User.Crystal);
		var user = Play.ReloadUser();
		Assert.Equal(crystal - spent, user.status.crystal);
		Assert.Equal(plays + 2, user.roulette.roulettePlayCount);
		Assert.Equal(first.prize.MstShop.purchasableId, first.decorationFacility.mstFacilityId);
		Assert.True(second.decorationFacility.IsUnseted);
		Assert.Contains(Game.Facilities, f => f.id == first.decorationFacility.id);
		FacilityModel[] facilities = null;
		FacilityModel.Index(models => facilities = models);
		Assert.True(Play.Until(() => facilities != null));
		Assert.Contains(facilities, f => f.id == first.decorationFacility.id);

		Game.User.Crystal = roulette.Price(plays + 2) - 1;
		view.Play();
		Play.Shown<UseDiamondWindow>().OnOKButtonClicked();
		Assert.True(Play.Until(() => GameObject.Find("DiamondChargeWindow(Clone)") != null));
		Assert.Equal(plays + 2, Play.ReloadUser().roulette.roulettePlayCount);
		Assert.Null(Play.Shown<ErrorWindow>());
	}

	// The balloon port tapped on the field: in its window a cargo is picked and help asked for it, every cargo is
	// packed (with crystals where goods are short) and the balloon shipped; its points pay the point reward, received
	// in the reward view, and the balloon ranking board lists every player by the points the data gives them
	[Fact]
	public void PackedBalloonShipsAndEarnsItsPoints()
	{
		Play.Home();
		UnityEngine.Object.FindObjectOfType<BalloonPort>().OnTap(true);
		Play.CloseSupplementalTutorial();
		Assert.True(Play.Until(() => UnityEngine.Object.FindObjectsOfType<CargoItem>().Length == 3));
		var cargos = UnityEngine.Object.FindObjectsOfType<CargoItem>();
		var detail = Play.Shown<BalloonViewDetail>();
		var server = GameServer.Server.Store;

		cargos[1].OnTap();
		detail.OnHelpFriendButton();
		Assert.True(Play.Until(() => cargos[1].Model.helpType == BalloonCargoModel.HelpType.FriendHelp));
		int points = 0;
		foreach (var cargo in cargos)
		{
			cargo.OnTap();
			detail.OnPackButton();
			if (Play.Shown<ShortageItemDialog>() != null) Play.Shown<ShortageItemDialog>().OnOKButtonClicked();
			Assert.True(Play.Until(() => cargo.Model.IsPacked));
			points += cargo.Model.point;
		}
		detail.OnFlightBalloonButton();
		Assert.True(Play.Until(() => Play.Shown<BalloonWindow>() == null));

		var state = server.Player["balloonState"];
		Assert.Equal(1, (int)state["sumShippingCount"]);
		Assert.Equal(points + (int)server.Player["balloon"]["reward"]["balloonPoint"], (int)state["balloonPoint"]);
		UnityEngine.Object.FindObjectOfType<BalloonPort>().OnTap(true);
		Assert.True(Play.Until(() => Play.Shown<BalloonView>() != null && UnityEngine.Object.FindObjectsOfType<CargoItem>().Length == 3));
		Play.Shown<BalloonView>().OnShowRewardButton();
		Assert.True(Play.Until(() => Play.Shown<BalloonRewardView>() != null && Play.Shown<BalloonRewardItem>() != null));
		Play.Shown<BalloonRewardView>().OnRewardPointButtonClicked();
		Assert.True(Play.Until(() => Play.Shown<BalloonRewardPointView>() != null && Play.Shown<BalloonRewardItem>() != null));
		Play.Shown<BalloonRewardItem>().OnReceiveButton();
		Assert.True(Play.Until(() => state["receivedRewardIds"].Any()));
		Play.Shown<BalloonWindow>().OnCloseButtonClicked();

		Assert.True(Play.Until(() => Play.Shown<BalloonWindow>() == null));
		UnityEngine.Object.FindObjectOfType<BalloonRankingBoard>().OnTap(true);
		Assert.True(Play.Until(() => UnityEngine.Object.FindObjectsOfType<BalloonRankingListItem>().Length == 1 + server.Others.Count));
		var rows = UnityEngine.Object.FindObjectsOfType<BalloonRankingListItem>().Select(i => Play.Field<BalloonRankingModel>(i, "model")).OrderBy(m => m.rankNum).ToList();
		Assert.Equal(rows.Select(m => m.point).OrderByDescending(p => p), rows.Select(m => m.point));
		Assert.Equal((int)state["balloonPoint"], rows.Single(m => m.player.id == Game.User.id).point);
		Assert.All(rows.Where(m => m.player.id != Game.User.id),
			m => Assert.Equal((int?)server.Other(m.player.id.Value).SelectToken("balloonState.balloonPoint") ?? 0, m.point));
	}

	// A friend's cargo asking for help is on the balloon help board; packed from there, in the friend's
	// balloon window, it is the player's on the server too
	[Fact]
	public void FriendsCargoOnTheHelpBoardIsPackedByThePlayer()
	{
		Play.Home();
		UnityEngine.Object.FindObjectOfType<BalloonHelpBoard>().OnTap(true);
		Play.CloseSupplementalTutorial();
		Assert.True(Play.Until(() => Play.Shown<BalloonHelpListItem>() != null));
		var help = Play.Field<BalloonHelpModel>(Play.Shown<BalloonHelpListItem>(), "model");
		Play.Shown<BalloonHelpListItem>().OnShowNeighborCargoListButton();
		Assert.True(Play.Until(() => Play.Shown<CargoItem>() != null));

		Play.Shown<CargoItem>().OnTap();
		Play.Shown<BalloonViewDetail>().OnPackButton();

		Assert.True(Play.Until(() => Play.Shown<CargoItem>().Model.IsPacked));
		var cargo = GameServer.Server.Store.Other(help.player.id.Value)["balloon"]["cargos"].Single();
		Assert.Equal(Game.User.id, (int)cargo["packedUserId"]);
		var user = Play.ReloadUser();
		Assert.Equal(Game.User.Money, user.status.money);
		Assert.Equal(Game.User.ExpPoint, user.status.expPoint);
	}

	// A neighbour with no balloon (Ivan, visited from the rankings board): his balloon port tapped tells the player there
	// is no balloon, with no error, and the balloon window closes after the notice's OK
	[Fact]
	public void NeighbourWithNoBalloonIsToldSoAndTheWindowCloses()
	{
		Play.Home();
		UnityEngine.Object.FindObjectOfType<RankingBoard>().OnTap(true);
		System.Func<RankingListItem> ivan = () => Play.Shown<RankingListItem>(i => Play.Field<RankingModel>(i, "model").player.id == 3);
		Assert.True(Play.Until(() => Play.Shown<RankingViewFooter>() != null && Rows() != null && ivan() != null));
		var home = IngameController.Instance;
		ivan().OnGotoOtherButton();
		Assert.True(Play.Until(() => IngameController.Instance != home && SceneController.Current.Loaded && Play.IngameState() == "Normal", 30));
		Assert.Equal("Ivan", IngameController.Instance.User.nickname);

		Play.Command("tap IngameTerritory/BalloonPort(Clone)");
		Play.CloseSupplementalTutorial();

		System.Func<ConfirmDialog> notice = () => Play.Shown<ConfirmDialog>(d => d.DescriptionLabel.text == "気球がありません");
		Assert.True(Play.Until(() => notice() != null || Play.Shown<ErrorWindow>() != null));
		Assert.Null(Play.Shown<ErrorWindow>());
		notice().OnOKButtonClicked();
		Assert.True(Play.Until(() => Play.Shown<BalloonWindow>() == null));
	}

	// A cargo already packed cannot be packed again
	[Fact]
	public void PackedCargoIsNotPackedTwice()
	{
		Play.Veteran();
		BalloonModel balloon = null;
		BalloonModel.Create(b => balloon = b, m => { });
		Assert.True(Play.Until(() => balloon != null));
		var cargo = balloon.Cargos[0];
		BalloonModel.Point? point = null;
		cargo.AlchemizePack(true, p => point = p, c => { });
		Assert.True(Play.Until(() => point != null));

		BalloonCargoModel.Conflict? conflict = null;
		cargo.Pack(true, p => { }, c => conflict = c);
		Assert.True(Play.Until(() => conflict != null));

		Assert.True(conflict.Value.IsCommon);
		Assert.True(cargo.IsPacked);
	}

	// An avatar is sent on the business train (the station's window, a request's appointment window and its
	// avatar picker, the start button), whose start pays the event's rewards; the train leaves once the avatar has
	// walked in, and the trip ended early for crystals in the station's situation window brings it back with its trophy
	[Fact]
	public void BusinessTrainStartedWithAnAvatarPaysItsRewards()
	{
		Play.Home();
		UnityEngine.Object.FindObjectOfType<Station>().OnTap(true);
		Play.CloseSupplementalTutorial();
		Play.CloseSupplementalTutorial();
		Assert.True(Play.Until(() => Play.Shown<BusinessRequestItem>() != null));
		var business = IngameController.Instance.BusinessModel;
		Assert.Equal(BusinessModel.State.Ready, business.state);
		int money = Game.User.status.money;

		Play.Shown<BusinessRequestItem>(i => i.onTapped.Method.Name == "OnRequestItemClicked").OnTap();
		Play.Shown<BusinessAppointmentWindow>().OnSelectAvatarButton();
		Assert.True(Play.Until(() => Play.Shown<AvatarSelectItem>() != null));
		Play.Shown<AvatarSelectItem>().OnTap();
		Play.Shown<AvatarSelectWindow>().OnDecideButton();
		Assert.True(Play.Until(() => Play.Shown<AvatarSelectWindow>() == null));
		Play.Shown<BusinessAppointmentWindow>().OnAppointButton();
		Assert.True(Play.Until(() => business.AssignedAvatars.Count == 1));
		var rewards = business.Rewards;
		Assert.True(rewards.avgMoney > 0);
		Play.Shown<BusinessView>().OnStartButtonClick();

		Assert.True(Play.Until(() => IngameController.Instance.BusinessModel.state == BusinessModel.State.Dispatched));
		BusinessRewardModel.CurrentState? state = null;
		BusinessRewardModel.Index(s => state = s);
		Assert.True(Play.Until(() => state != null));
		Assert.NotNull(IngameController.Instance.BusinessModel.businessRequests.First(q => q.Avatar != null).endAt);
		Assert.Equal(1, state.Value.sumStartedCount);
		Assert.Equal(rewards.avgBusinessPoint, state.Value.businessPoint);
		Assert.Equal(money + rewards.avgMoney, Play.ReloadUser().status.money);

		var train = UnityEngine.Object.FindObjectOfType<Train>();
		Assert.True(Play.Until(() => Play.Field<object>(train, "actionState").ToString() == "Wait", 60));
		UnityEngine.Object.FindObjectOfType<Station>().OnTap(true);
		Assert.True(Play.Until(() => Play.Shown<RemainingTime>(r => r.OnCrystalUsed != null) != null));
		Play.Shown<RemainingTime>(r => r.OnCrystalUsed != null).OnShortenButton();
		Play.Shown<UseDiamondWindow>().OnOKButtonClicked();
		Assert.True(Play.Until(() => train.MvpTrophies.Count == 1));
		Assert.True(train.IsIdling);
	}

	// The trip's countdown ends while the member sent is still walking in to the train: the train still leaves once the
	// member is aboard, comes back and brings the member's trophy
	[Fact]
	public void TripEndingWhileTheMemberBoardsStillBringsTheTrainBack()
	{
		Play.Home();
		var station = UnityEngine.Object.FindObjectOfType<Station>();
		station.OnTap(true);
		Play.CloseSupplementalTutorial();
		Play.CloseSupplementalTutorial();
		Assert.True(Play.Until(() => Play.Shown<BusinessRequestItem>() != null));
		Play.Shown<BusinessRequestItem>(i => i.onTapped.Method.Name == "OnRequestItemClicked").OnTap();
		Play.Shown<BusinessAppointmentWindow>().OnSelectAvatarButton();
		Assert.True(Play.Until(() => Play.Shown<AvatarSelectItem>() != null));
		Play.Shown<AvatarSelectItem>().OnTap();
		Play.Shown<AvatarSelectWindow>().OnDecideButton();
		Assert.True(Play.Until(() => Play.Shown<AvatarSelectWindow>() == null));
		Play.Shown<BusinessAppointmentWindow>().OnAppointButton();
		Assert.True(Play.Until(() => IngameController.Instance.BusinessModel.AssignedAvatars.Count == 1));
		Play.Shown<BusinessView>().OnStartButtonClick();
		var train = UnityEngine.Object.FindObjectOfType<Train>();
		Assert.True(Play.Until(() => train.IsWaitStaring));

		// The station's countdown ends, as its counter calls it.
		station.SendMessage("OnComebackTime");

		Assert.True(Play.Until(() => train.MvpTrophies.Count == 1, 60));
		Assert.True(train.IsIdling);
	}

	// The train back from its trip brings the gold trophy of the member sent; collecting it (a tap on it) shows
	// the MVP cut-in, then the butler's word, and brings twice the trip's average rank points (no money, no
	// experience), as signing in again shows
	[Fact]
	public void TrainBackFromItsTripBringsTheMvpTrophy()
	{
		Play.Home();
		var business = IngameController.Instance.BusinessModel;
		var ellen = Game.Avatars.First(a => a.name == "Ellen");
		Play.Await(done => business.businessRequests[0].Assign(business, ellen, done, m => { }));
		Play.Await<BusinessModel>(done => business.Start(done, m => { }));
		// The trip ends on the server; the town loaded again finds the train due back.
		var trip = (JObject)GameServer.Server.Store.Player["business"];
		trip["endAt"] = GameServer.Store.After(-1);
		var town = IngameController.Instance;
		Play.Command("send IngameUIRoot OnHomeButtonClicked");
		Assert.True(Play.Until(() => IngameController.Instance != town && SceneController.Current.Loaded, 30));

		var train = UnityEngine.Object.FindObjectOfType<Train>();
		Assert.True(Play.Until(() => train.MvpTrophies.Count == 1));
		string rankPoint = (int.Parse(Play.Hud("rankPointLabel")) + 2 * business.avgReward.avgRankPoint).ToString();

		Play.Command("tap Train(Clone)/ProductPosition/productPosList/FacilityProduct(Clone)", () => Play.Shown<MvpCutinAvatarWindow>() != null);
		Play.Command("send CutinMvp(Clone) OnCloseButtonClicked", () => Play.Shown<ButlerMessagePopup>() != null);
		Play.Command("send ButlerMessagePopup(Clone) OnOKButtonClicked", () => Play.Hud("rankPointLabel") == rankPoint);
		Play.SignInAgainKeepsTheHud();
	}

	// The rows the rankings window shows, by place, once its page has come (its buttons are back on).
	static RankingModel[] Rows()
	{
		if (!Play.Field<UIButton>(Play.Shown<RankingViewFooter>(), "ownersRankingButton").isEnabled) return null;
		return UnityEngine.Object.FindObjectsOfType<RankingListItem>().Select(i => Play.Field<RankingModel>(i, "model")).OrderBy(m => m.rankingNumber).ToArray();
	}

	// The rankings board tapped on the field lists every player the server holds by level, the player's own
	// row marked, a page of ten at a time; the owner's button finds the player's page; the friends' tab holds only the
	// player and the player's friends
	[Fact]
	public void RankingsListEveryPlayerWithThePlayersOwnPlace()
	{
		Play.Home();
		var server = GameServer.Server.Store;
		int players = 1 + server.Others.Count;
		UnityEngine.Object.FindObjectOfType<RankingBoard>().OnTap(true);
		Assert.True(Play.Until(() => Play.Shown<RankingViewFooter>() != null && Rows() != null && Rows().Length == players));
		var header = Play.Shown<RankingViewHeader>();
		var footer = Play.Shown<RankingViewFooter>();

		header.OnLevelButton();
		RankingModel[] rows = null;
		Assert.True(Play.Until(() => (rows = Rows()) != null && rows.Select(r => r.playerLevel).SequenceEqual(rows.Select(r => r.playerLevel).OrderByDescending(l => l))));
		Assert.Equal(Enumerable.Range(1, players), rows.Select(r => r.rankingNumber));
		var own = rows.Single(r => r.player.id == Game.User.id);
		var ownRow = UnityEngine.Object.FindObjectsOfType<RankingListItem>().Single(i => Play.Field<RankingModel>(i, "model") == own);
		Assert.True(Play.Field<GameObject>(ownRow, "myRankingBg").activeSelf);
		footer.OnNextPagerButton();
		Assert.True(Play.Until(() => Play.Field<UILabel>(footer, "pagerLabel").text.StartsWith("2/") && Rows() != null && Rows().Length == 0));
		footer.OnOwnersRankingButton();
		Assert.True(Play.Until(() => Rows() != null && Rows().Any(r => r.player.id == Game.User.id)));

		header.OnFriendButton();
		var friends = server.List("friends").Where(f => (string)f["category"] != "Bookmark").Select(f => (int)f["toUserId"]).ToArray();
		Assert.True(Play.Until(() => (rows = Rows()) != null && rows.Length == 1 + friends.Length && rows.Length < players));
		Assert.All(rows, r => Assert.True(r.player.id == Game.User.id || friends.Contains(r.player.id.Value)));
		Assert.Equal("1/1ページ", Play.Field<UILabel>(footer, "pagerLabel").text);
	}
}
