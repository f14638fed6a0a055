using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;
using static Play;

// The church's search and arranged proposals, following up sent proposals, answering received
// ones, proposing on a neighbour's field and gifting costumes. The veteran's Ellen (1005, 20, single) has a
// proposal from Henry (1103, of Hanna's family, player 2); Ivan (1201, 24, player 3) is single, and so is Hector (1104,
// 22, of Hanna's family), at work on her field; Finn, newly wed, waits for costumes at the donation box. 100 crystals.
// The noble player's Ellen has a proposal out to Hector, who hesitates.
public class MarriageTests
{
	// The church's search for singles, then an arranged proposal to one found (ChurchListView).
	[Fact]
	public void ChurchSearchFindsSinglesAndSendsAnArrangedProposal()
	{
		var game = VeteranInTown();
		var found = Await<AvatarModel[]>(done => AvatarModel.Search(18, 30, AvatarModel.Gender.Male, RankCategory.Under,
			Skill.Type.TypeCount, 0, Skill.Type.TypeCount, 0, Skill.Type.TypeCount, 0, false, done));
		var ivan = found.First(a => a.id == 1201);

		var proposal = Await<ProposalModel>(done => ProposalModel.Create(1005, ivan.id.Value, ProposalModel.Approach.Arranged, done, message => { }));

		Assert.All(found, a => Assert.Equal(AvatarModel.Gender.Male, a.gender));
		Assert.DoesNotContain(found, a => a.IsMarried);
		Assert.Equal("Ivan", proposal.toAvatar.name);
		var sent = ReloadedProposals(game).Sent.Single();
		Assert.Equal(ProposalModel.Approach.Arranged, sent.approach);
		Assert.True(sent.Pending);
	}

	// A proposal sent from the church cancelled with crystals (the seat's approaching button, the approach
	// window's cancel and ProposeCancelWindow's pay button).
	[Fact]
	public void CancelledProposalIsGoneAndCharged()
	{
		ChurchCancelWindow().OnPayButton();

		Assert.True(Play.Until(() => SingletonBehaviour<GameController>.Instance.User.Crystal == 100 - CrystalCalculator.ProposalCancel));
		Assert.Empty(ReloadedProposals(SingletonBehaviour<GameController>.Instance).Sent);
		Assert.Equal(100 - CrystalCalculator.ProposalCancel, ReloadUser().Crystal);
	}

	// Cancelled for free instead, it costs Ellen charm, which a charm drop shows and the server and signing in
	// again keep.
	[Fact]
	public void ProposalCancelledForFreeCostsCharm()
	{
		var game = SingletonBehaviour<GameController>.Instance;
		var cancel = ChurchCancelWindow();
		int charm = game.Avatars.FindByID(1005).ability.charm;

		cancel.OnCancelButton();

		Assert.True(Play.Until(() => Shown<DropCharm>() != null));
		Assert.Equal(charm - 3, game.Avatars.FindByID(1005).ability.charm);
		Assert.Equal(charm - 3, Reloaded(1005).ability.charm);
		Assert.Empty(ReloadedProposals(game).Sent);
		Assert.Equal(100, ReloadUser().Crystal);
		SignInAgainKeepsTheHud();
		Assert.Equal(charm - 3, game.Avatars.FindByID(1005).ability.charm);
	}

	// A proposal cancelled already cannot be cancelled again; ChurchView hears of it through onConflict.
	[Fact]
	public void CancellingAGoneProposalReachesOnConflict()
	{
		VeteranInTown();
		var proposal = Await<ProposalModel>(done => ProposalModel.Create(1005, 1201, ProposalModel.Approach.Arranged, done, message => { }));
		Await(done => proposal.Cancel(false, done, message => { }));
		string conflict = null;

		proposal.Cancel(false, () => { }, message => conflict = message);

		Assert.True(Play.Until(() => conflict != null));
	}

	// A refusal that came while the player was away (planted on the server before signing in, under an id of
	// its own, which no local storage has marked told) is told by its cut-in as the town is entered, and shows its seat
	// heart-broken in the church; cheered up there, it brings the proposal's rank points, which signing in again keeps.
	[Fact]
	public void CheeringUpAfterARefusalBringsItsRankPoints()
	{
		Assert.True(Login("veteran", "Ingame", () => GameServer.Server.Store.List("proposals").Add(new JObject { ["id"] = 9603,
			["approach"] = "Arranged", ["fromAvatarId"] = 1005, ["toAvatarId"] = 1201, ["compatibility"] = 50, ["fromRewardRankPoint"] = 6,
			["toRewardRankPoint"] = 0, ["state"] = "Rejected", ["invalidateAt"] = GameServer.Store.After(86400), ["isRealFriend"] = false,
			["isGameFriend"] = false, ["mstProposalRejectMessageId"] = null })));
		Assert.True(Play.Until(() => { CloseNews(); return GameObject.Find("CutinProposeFail(Clone)") != null; }, 30));
		Command("send CutinProposeFail(Clone) OnCloseButtonClicked", () => { CloseNews(); return IngameState() == "Normal"; });
		// The refusal is told once: the church shows its seat with no cut-in.
		Command("tap ChurchFacility(Clone)", () => Shown<ChurchNotApproach>() != null);
		Assert.Null(GameObject.Find("CutinProposeFail(Clone)"));

		Command("send ChurchWindow(Clone)/MainPanel/ChurchView(Clone)/UIGrid/00_Prefab(Clone) OnHeartBrokenButton", () => Hud("rankPointLabel") == "6");

		Assert.Empty(ReloadedProposals(SingletonBehaviour<GameController>.Instance).Sent);
		SignInAgainKeepsTheHud();
	}

	// A proposal the partner hesitates over, retried with the plain ring where the two get on: the proposal and
	// wedding cut-ins play, Ivan joins the family and Ellen's seat is gone, and so it stays after signing in again.
	[Fact]
	public void ProposalRetriedWithThePlainRingMarriesTheCouple()
	{
		RetryWithThePlainRing(20, "CutinProposeSuccess(Clone)");
		Command("send CutinProposeSuccess(Clone) OnCloseButtonClicked", () => GameObject.Find("CutinMarriage(Clone)") != null);
		Command("send CutinMarriage(Clone) OnCloseButtonClicked", () => Shown<ChurchApproaching>() == null && IngameState() == "UI");
		var hud = HudFigures();

		SignInAgain();

		Assert.Equal(1201, Reloaded(1005).spouseId);
		Assert.Contains(SingletonBehaviour<AvatarManager>.Instance.Workers, a => a.id == 1201);
		Assert.Empty(ReloadedProposals(SingletonBehaviour<GameController>.Instance).Sent);
		Assert.Equal(hud, HudFigures());
	}

	// Where they do not get on, the plain ring is refused: the failure cut-in plays, and the proposal is kept
	// refused, at no cost, with Ellen single.
	[Fact]
	public void ProposalRetriedWithThePlainRingIsRefusedWhereTheyDoNotGetOn()
	{
		RetryWithThePlainRing(-15, "CutinProposeFail(Clone)");

		Assert.True(ReloadedProposals(SingletonBehaviour<GameController>.Instance).Sent.Single().Rejected);
		Assert.Null(Reloaded(1005).spouseId);
		Assert.Equal(100, ReloadUser().Crystal);
	}

	// Accepting a received proposal (Ellen's detail, its offer button, the offer's accept, the butler's and the
	// accept window's OK): Ellen marries into Henry's family and leaves hers, and signed in again she is still gone.
	[Fact]
	public void AcceptedProposalSendsTheMemberIntoTheProposersFamily()
	{
		Offer();
		Command("send offerAvatarItemPrefab(Clone) OnAcceptButton", () => Shown<ButlerConfirmDialog>() != null);
		Command("send ButlerConfirmDialog(Clone) OnOKButtonClicked", () => GameObject.Find("ProposeAcceptWindow(Clone)") != null);
		Command("send ProposeAcceptWindow(Clone) OnOKButtonClicked", () => GameObject.Find("CutinMarry(Clone)") != null);
		Command("send CutinMarry(Clone) OnCloseButtonClicked", () => IngameState() == "Normal");
		var hud = HudFigures();

		SignInAgain();

		Assert.DoesNotContain(SingletonBehaviour<AvatarManager>.Instance.Workers, a => a.id == 1005);
		Assert.Equal(1103, Await<AvatarModel>(done => AvatarModel.Show(1005, done)).spouseId);
		Assert.True(ReloadUser().status.rankPoint > 200);
		Assert.Empty(ReloadedProposals(SingletonBehaviour<GameController>.Instance).Received);
		Assert.Equal(hud, HudFigures());
	}

	// Refusing a received proposal (the offer's refuse and the reject window's OK), and blocking its sender's
	// player.
	[Fact]
	public void RejectedProposalIsGoneAndTheSenderBlocked()
	{
		var game = SingletonBehaviour<GameController>.Instance;
		Offer().OnRefuseButton();
		Assert.True(Play.Until(() => Shown<ProposeRejectWindow>() != null));

		Shown<ProposeRejectWindow>().OnOKButtonClicked();

		Assert.True(Play.Until(() => Shown<MarriageOfferView>() == null));
		Assert.Empty(ReloadedProposals(game).Received);
		Await(done => ProposalBlockUserModel.Block(2, done));
		var blocked = Await<FriendModel[]>(done => ProposalBlockUserModel.Index(1, (users, pages) => done(users)));
		Assert.Contains(blocked, b => b.toUserId == 2);
	}

	// An offer already answered cannot be accepted; MarriageOfferView hears of it through onConflict.
	[Fact]
	public void AcceptingAnAnsweredOfferReachesOnConflict()
	{
		var game = VeteranInTown();
		var offer = game.Proposals.Received.Single(p => p.toAvatarId == 1005);
		Await<ProposalResultPoint>(done => offer.Reject(null, done, message => { }));
		string conflict = null;

		offer.Accept(p => { }, message => conflict = message);

		Assert.True(Play.Until(() => conflict != null));
		Assert.Null(Reloaded(1005).spouseId);
	}

	// On Hanna's field (visited with Ellen) Hector is at work; a tap on him opens OtherTerritoryWindow, whose
	// offer button and the approach window's OK send a direct proposal, and whose cancel button takes it back for charm.
	[Fact]
	public void DirectProposalOnANeighboursFieldIsSentAndCancelled()
	{
		var game = HectorOnHannasField();
		int charm = game.Avatars.FindByID(1005).ability.charm;
		Assert.True(Field<UIButton>(Shown<OtherTerritoryDetailView>(), "offerButton").isEnabled);

		Command("send OtherTerritoryDetailView(Clone) OnOfferButton");
		Command("send AvatarListProposeWindow(Clone) OnOKButtonClicked", () => Shown<ProposeRequestSuccessWindow>() != null);
		var sent = ReloadedProposals(game).Sent.Single();
		Assert.Equal(ProposalModel.Approach.Direct, sent.approach);
		Assert.Equal(1104, sent.toAvatarId);
		Command("send AvatarListRequestSuccessWindow(Clone) OnCloseButtonClicked", () => Shown<ProposeRequestSuccessWindow>() == null);
		Command("send OtherTerritoryDetailView(Clone) OnCancelButton", () => Shown<ProposeCancelWindow>() != null);
		Command("send AvatarListCancelWindow(Clone) OnCancelButton", () => game.Avatars.FindByID(1005).ability.charm == charm - 3);

		Assert.Equal(charm - 3, Reloaded(1005).ability.charm);
		Assert.Empty(ReloadedProposals(game).Sent);
	}

	// Hector hesitates over Ellen's proposal (the noble player's); in the church her seat's approaching button
	// shows it, and its give-up (ChurchGiveUpWindow) takes the proposal back, for no charm, and frees her seat.
	[Fact]
	public void HesitantProposalIsGivenUpInTheChurch()
	{
		Home("noble");
		int charm = Reloaded(1005).ability.charm;
		Command("tap Facilities/ChurchFacility(Clone)", () => Shown<ChurchApproaching>() != null);
		Command("send ChurchView(Clone)/UIGrid/00_Prefab(Clone) OnApproachingButton");
		CloseSupplementalTutorial();

		Command("send ChurchProposeWindow(Clone) OnCancelButtonClicked", () => GameObject.Find("ChurchGiveUpWindow(Clone)") != null);
		Command("send ChurchGiveUpWindow(Clone) OnOKButtonClicked", () => Shown<ChurchApproaching>() == null && Shown<ChurchNotApproach>() != null);

		Assert.Empty(ReloadedProposals(SingletonBehaviour<GameController>.Instance).Sent);
		Assert.Equal(charm, Reloaded(1005).ability.charm);
	}

	// The same hesitation seen on Hanna's field, given up there (AvatarListGiveUpWindow).
	[Fact]
	public void HesitantProposalIsGivenUpOnANeighboursField()
	{
		var game = HectorOnHannasField("noble");
		Assert.True(Field<UIButton>(Shown<OtherTerritoryDetailView>(), "giveupButton").gameObject.activeSelf);

		Command("send OtherTerritoryDetailView(Clone) OnGiveupButton", () => GameObject.Find("AvatarListGiveUpWindow(Clone)") != null);
		// The offer button, hidden while the proposal is out, shows enabled once it is given up.
		var offer = Field<UIButton>(Shown<OtherTerritoryDetailView>(), "offerButton");
		Command("send AvatarListGiveUpWindow(Clone) OnOKButtonClicked", () => offer.gameObject.activeSelf && offer.isEnabled);

		Assert.Empty(ReloadedProposals(game).Sent);
	}

	// Costumes gifted to a newly wed avatar at the donation box (Donation -> DonationWindow -> DonationListView
	// -> DonationSelectView's slot and OK -> GiftCostumeDialog), after the help page its first tap shows; the gift's rank
	// points (3 for the check shirt, of the lowest rarity) stay after signing in again.
	[Fact]
	public void GiftedCostumesLeaveTheInventory()
	{
		Home();
		Assert.True(Play.Until(() => Object.FindObjectOfType<Donation>() != null));
		var box = Object.FindObjectOfType<Donation>();
		box.OnTap(true);
		Play.CloseSupplementalTutorial();
		Assert.True(Play.Until(() => Object.FindObjectOfType<DonationTarget>() != null));
		Object.FindObjectOfType<DonationTarget>().OnDonation();
		var select = Object.FindObjectOfType<DonationSelectView>();
		Assert.True(Play.Until(() => select.CostumeLoadFinishFlg));

		Object.FindObjectOfType<CostumeSelectSlot>().OnSlotButton();
		var gift = select.SelectCostumes.Single();
		select.OnDonationButton();
		Assert.Equal("贈る服は失いますがよろしいですか？", Object.FindObjectOfType<GiftCostumeDialog>().DescriptionLabel.text);
		Object.FindObjectOfType<GiftCostumeDialog>().OnOKButtonClicked();

		Assert.True(Play.Until(() => box.UnbestowedModel.Length == 0 && Hud("rankPointLabel") == "3"));
		Assert.DoesNotContain(Await<CostumeModel[]>(done => CostumeModel.Index(done)), c => c.id == gift.id);
		Assert.Empty(Await<UnbestowedModel[]>(done => UnbestowedModel.Index(done)));
		SignInAgainKeepsTheHud();
	}

	//======================================================================
	// Helpers
	//======================================================================

	// From the church: Ellen's seat, an arranged proposal to Ivan found in its list, then the seat's approaching
	// button and the approach window's cancel, up to ProposeCancelWindow.
	static ProposeCancelWindow ChurchCancelWindow()
	{
		Home();
		Object.FindObjectOfType<ChurchFacility>().OnTap(true);
		Assert.True(Play.Until(() => Shown<ChurchNotApproach>() != null));
		Shown<ChurchNotApproach>().OnArrangedMarriageButton();
		Assert.True(Play.Until(() => Shown<ChurchSearchResult>(r => Texts(r).Contains("Ivan")) != null));
		Shown<ChurchSearchResult>(r => Texts(r).Contains("Ivan")).OnArrangedMarriageButton();
		Shown<ProposeApproachWindow>().OnOKButtonClicked();
		Assert.True(Play.Until(() => Shown<ProposeRequestSuccessWindow>() != null));
		Shown<ProposeRequestSuccessWindow>().OnCloseButtonClicked();
		Assert.True(Play.Until(() => Shown<ChurchApproaching>() != null));
		Shown<ChurchApproaching>().OnApproachingButton();
		Assert.True(Play.Until(() => Shown<ProposeApproachWindow>() != null));
		Shown<ProposeApproachWindow>().OnOKButtonClicked();
		Assert.True(Play.Until(() => Shown<ProposeCancelWindow>() != null));
		return Shown<ProposeCancelWindow>();
	}

	// Hanna's field visited with Ellen (by the veteran, or the player given), and Hector, at work there, tapped.
	static GameController HectorOnHannasField(string player = "veteran")
	{
		Home(player);
		SocialTests.VisitHanna("Ellen");
		if (Play.Until(() => Shown<SupplementTutorialWindow>() != null, 2)) CloseSupplementalTutorial();
		Command("tap Avatars/Prefab(Clone)", () => Shown<OtherTerritoryDetailView>() != null);
		return SingletonBehaviour<GameController>.Instance;
	}

	// Ellen's arranged proposal to Ivan, which the server marks as hesitated over while the player is away, retried from
	// the church (the seat's approaching button, the help page, the approach window's ring button, the plain ring and the
	// approach window's OK) up to the cut-in named.
	static void RetryWithThePlainRing(int compatibility, string cutin)
	{
		Home(plant: () => GameServer.Server.Store.List("proposals").Add(new JObject {
			["id"] = 9602, ["approach"] = "Arranged", ["fromAvatarId"] = 1005, ["toAvatarId"] = 1201, ["compatibility"] = compatibility,
			["fromRewardRankPoint"] = 0, ["toRewardRankPoint"] = 0, ["state"] = "Hesitant", ["invalidateAt"] = GameServer.Store.After(86400),
			["isRealFriend"] = false, ["isGameFriend"] = false, ["mstProposalRejectMessageId"] = null }));
		Command("tap ChurchFacility(Clone)", () => Shown<ChurchApproaching>() != null);
		Command("send 00_Prefab(Clone) OnApproachingButton");
		CloseSupplementalTutorial();
		Assert.True(Play.Until(() => Shown<ProposeApproachWindow>() != null));
		Command("send ChurchProposeWindow(Clone) OnOKButtonClicked", () => Shown<ChurchSelectRingWindow>() != null && Shown<ProposeApproachWindow>() == null);
		Command("send ChurchSelectRingWindow(Clone) OnRingButton", () => Shown<ProposeApproachWindow>() != null && Shown<ChurchSelectRingWindow>() == null);
		Command("send ChurchProposeWindow(Clone) OnOKButtonClicked", () => GameObject.Find(cutin) != null);
	}

	static string[] Texts(Component root)
	{
		return root.GetComponentsInChildren<UILabel>(true).Select(label => label.text).ToArray();
	}

	// Henry's offer to Ellen, as her detail's offer button shows it.
	static OfferAvatarItem Offer()
	{
		Detail("Ellen").OnOfferButton();
		Assert.True(Play.Until(() => Shown<OfferAvatarItem>() != null));
		return Shown<OfferAvatarItem>();
	}

	// The player's proposals reloaded from the server into the game's collection.
	static ProposalCollection ReloadedProposals(GameController game)
	{
		return Await<ProposalCollection>(done => game.Proposals.Reload(done));
	}

}
