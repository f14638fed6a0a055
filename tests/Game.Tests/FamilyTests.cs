using System;
using System.Linq;
using UniRx;
using UnityEngine;
using Xunit;
using static Play;

// The family, the avatar detail and its actions, retirement, children, fiancés and NPC spouses.
// The veteran's family: Arthur (1001, head, 25) and Beth (1002, 23, from Ivan's family, player 3) married; their
// children Cody (1003, 5) and Dora (1004, 12, abilities not yet clarified); Ellen (1005, 20, single, seeking a
// partner), to whom Henry (1103, of player 2) has proposed and for whom the NPC Noah ("npc1301") is a candidate.
// 100 crystals.
public class FamilyTests
{
	// The family list of My House: a row for each working member, the head first, and the house count.
	[Fact]
	public void FamilyListShowsTheWorkingMembersAndTheHouseCount()
	{
		var game = VeteranInTown();
		int capacity = game.Facilities.MyHouse.Capacity;

		var list = SingletonBehaviour<UIManager>.Instance.PresentUI<AvatarListWindow>("AvatarListWindow");

		Assert.True(Play.Until(() => list.GetComponentsInChildren<RetirableAvatarItem>().Length > 0));
		var rows = list.GetComponentsInChildren<RetirableAvatarItem>().Select(row => Texts(row)).ToList();
		Assert.Contains("Arthur", rows[0]);
		Assert.Equal(new[] { "Arthur", "Beth", "Dora", "Ellen" }, rows.Select(row => row.First(Names.Contains)).OrderBy(name => name));
		Assert.Contains("4/" + capacity, Texts(list));
	}

	// Rename an avatar from the avatar detail (NameInputWindow's OK).
	[Fact]
	public void RenamedAvatarKeepsItsNewName()
	{
		var game = VeteranInTown();
		var dora = game.Avatars.FindByID(1004);

		Await(done => dora.Update("Doris", done, message => { }));

		Assert.Equal("Doris", dora.name);
		Assert.Equal("Doris", Reloaded(1004).name);
	}

	// The seek-marriage check box of the avatar detail.
	[Fact]
	public void SeekMarriageToggleTurnsSeekingOff()
	{
		var game = VeteranInTown();
		var ellen = game.Avatars.FindByID(1005);

		Await(done => ellen.ToggleMarriageActivity(done));

		Assert.False(ellen.MarriageActivity);
		Assert.False(Reloaded(1005).MarriageActivity);
	}

	// Clarifying a member's abilities for crystals (UIAvatarAbilities' clarify button and its UseDiamondWindow).
	[Fact]
	public void ClarifiedMemberShowsItsAbilitiesForCrystals()
	{
		var game = VeteranInTown();
		var dora = game.Avatars.FindByID(1004);
		Assert.False(dora.clarified);

		ClarifyWithCrystals(dora).OnOKButtonClicked();

		Assert.True(Play.Until(() => dora.clarified));
		Assert.Equal(100 - CrystalCalculator.AvatarClarify, game.User.Crystal);
		Assert.True(Reloaded(1004).clarified);
		Assert.Equal(100 - CrystalCalculator.AvatarClarify, ReloadUser().Crystal);
	}

	// With too few crystals the clarify is not sent; the crystal shop opens instead.
	[Fact]
	public void ClarifyWithTooFewCrystalsOpensTheCrystalShop()
	{
		var game = VeteranInTown();
		var dora = game.Avatars.FindByID(1004);
		game.User.Crystal = CrystalCalculator.AvatarClarify - 1;

		ClarifyWithCrystals(dora).OnOKButtonClicked();

		Assert.True(Play.Until(() => GameObject.Find("DiamondChargeWindow(Clone)") != null));
		Assert.False(dora.clarified);
		Assert.False(Reloaded(1004).clarified);
		Assert.Equal(100, ReloadUser().Crystal);
	}

	// A power-up item used on a member (UIAvatarAbilities' item button opens UsePowerUpItemWindow).
	[Fact]
	public void PowerUpItemRaisesTheAbilityAndIsUsedUp()
	{
		var game = VeteranInTown();
		var arthur = game.Avatars.FindByID(1001);
		var window = SingletonBehaviour<UIManager>.Instance.PresentUI<UsePowerUpItemWindow>("UsePowerUpItemWindow");
		window.Initialize(UsePowerUpItemWindow.ItemType.Ability, arthur);
		bool raised = false;
		window.onPowerUp = (avatar, item, result) => raised = true;

		window.transform.GetComponentsInChildren<UseAvatarPowerUpItem>().Single(cell => cell.Model.mstItemId == 51).OnUseAvatarPowerUpItem();
		window.OnUseButton();

		Assert.True(Play.Until(() => raised));
		Assert.Equal(55, arthur.ability.vitality);
		Assert.Equal(0, game.Items.FindByMstID(51).amount);
		Assert.Equal(55, Reloaded(1001).ability.vitality);
	}

	// An item the player does not have is refused, and the refusal reaches the window's onConflict.
	[Fact]
	public void PowerUpWithoutTheItemReachesOnConflict()
	{
		var game = VeteranInTown();
		var arthur = game.Avatars.FindByID(1001);
		string conflict = null;

		arthur.PowerUp(52, result => { }, message => conflict = message);

		Assert.True(Play.Until(() => conflict != null));
		Assert.Equal(45, Reloaded(1001).ability.intelligence);
	}

	// The relatives of a member (AvatarDetailView's family button), and the owner of the family a spouse
	// came from (the row's owner button opens OwnerInfoWindow).
	[Fact]
	public void RelativesListShowsTheFamilyAndTheSpousesOwner()
	{
		var game = VeteranInTown();
		var dora = game.Avatars.FindByID(1004);
		string ivan = "Ivan" + Localization.Get("User.NickName");

		var window = SingletonBehaviour<UIManager>.Instance.PresentUI<FamilyListWindow>("FamilyListWindow");
		window.Initialize(dora, game.Avatars);

		Assert.True(Play.Until(() => Texts(window).Contains(ivan)));
		var rows = window.GetComponentsInChildren<FamilyListItem>();
		Assert.Equal(new[] { "Arthur", "Beth", "Dora", "Cody" }, rows.Select(row => Texts(row).First(Names.Contains)));
		Assert.Contains(ivan, Texts(rows[1]));

		Assert.True(UICamera.Tap(rows[1].transform.Find("ownerButtonObject").gameObject));
		Assert.True(Play.Until(() => GameObject.Find("OwnerInfoWindow(Clone)") != null));
		Assert.Contains(ivan, Texts(GameObject.Find("OwnerInfoWindow(Clone)").transform));
	}

	// The DNA reference (SettingView's DNA button): every face of the master, the one no member has under a
	// cover, and only the face colours the family has (the master's third face and colour are nobody's); each part tab
	// shows its own traits and the colours it uses (back hair, eyebrows and beard take the front hair's).
	[Fact]
	public void DnaReferenceCoversTheTraitsTheFamilyLacks()
	{
		VeteranInTown();

		IngameController.Instance.MoveDNAReference();

		Assert.True(Play.Until(() => SceneController.Current is DNAReferenceController && SingletonBehaviour<DNACommon>.Instance.IsInitialized));
		var dna = SingletonBehaviour<DNACommon>.Instance;
		var traits = dna.GetComponentsInChildren<DNATrait>();
		Assert.Equal(new[] { "DNATRait_1", "DNATRait_2", "DNATRait_15" }, traits.Select(t => t.name));
		Assert.Equal(new[] { false, false, true }, traits.Select(t => t.transform.Find("notAvailableObj").gameObject.activeSelf));
		Assert.Equal(new[] { "DNAColor_1", "DNAColor_2" }, dna.GetComponentsInChildren<DNAColor>().Select(c => c.name));
		var parts = new (Action tab, string traits, string colors)[] {
			(dna.OnEyeTab, "3 4 21", "3 4"), (dna.OnMouthTab, "5 6 41", "5 6"), (dna.OnHairTab, "7 8 94", "7 8"),
			(() => dna.GetComponentInChildren<DNAHairTab>().OnBackHairTab(), "9 10 136", "7 8"), (dna.OnEyeBrowTab, "11 12 61", "7 8"),
			(dna.OnBeardTab, "13 14 171", "7 8"),
		};
		foreach (var part in parts)
		{
			part.tab();
			Assert.True(Play.Until(() => Ids<DNATrait>(dna) == part.traits && Ids<DNAColor>(dna) == part.colors), part.traits);
		}
	}

	// A baby's traits changed for crystals: from Arthur's detail his family, Cody's row, the Future button and
	// its popup, then in the DNA scene the mouth tab, another mouth, the decide button and the crystal window's OK.
	[Fact]
	public void ManipulatedTraitIsKeptAndCharged()
	{
		var confirm = ManipulateCodysMouth();

		confirm.OnOKButtonClicked();

		Assert.True(Play.Until(() => SceneController.Current is IngameController && SceneController.Current.Loaded, 30));
		Assert.Equal(6, Reloaded(1003).trait[(int)AvatarModel.Traits.Protocol.Mouth]);
		Assert.Equal(100 - CrystalCalculator.ManipulateTrait, ReloadUser().Crystal);
	}

	// With too few crystals the change is not sent; the crystal shop opens instead.
	[Fact]
	public void ManipulationWithTooFewCrystalsOpensTheCrystalShop()
	{
		var confirm = ManipulateCodysMouth();
		SingletonBehaviour<GameController>.Instance.User.Crystal = CrystalCalculator.ManipulateTrait - 1;

		confirm.OnOKButtonClicked();

		Assert.True(Play.Until(() => Shown<DiamondChargeWindow>() != null));
		Assert.Equal(5, Reloaded(1003).trait[(int)AvatarModel.Traits.Protocol.Mouth]);
		Assert.Equal(100, ReloadUser().Crystal);
	}

	// Change clothes (AvatarDetailView's clothes button): the dressing scene shows what Arthur wears and the
	// inventory's costume for him; its change button and the picker's decide put it on, and back in town (a new
	// sign-in) he still wears it.
	[Fact]
	public void ChangedCostumeIsWornByTheAvatar()
	{
		Detail("Arthur").OnChangeClothesButton();
		Assert.True(Play.Until(() => SceneController.Current is ChangeClothesController && SceneController.Current.Loaded, 30));
		var scene = SingletonBehaviour<ChangeClothes>.Instance;
		Assert.Equal(new[] { "Plain Clothes", "Check Shirt" }, Texts(scene));

		scene.OnChangeButton();
		Assert.True(Play.Until(() => Shown<AvatarSelectItem>() != null));
		Shown<AvatarSelectWindow>().OnDecideButton();

		Assert.True(Play.Until(() => Texts(scene)[0] == "Check Shirt"));
		((ChangeClothesController)SceneController.Current).MoveIngame();
		Assert.True(Play.Until(() => SceneController.Current is IngameController && SceneController.Current.Loaded, 30));
		Assert.Equal(3, SingletonBehaviour<GameController>.Instance.Avatars.FindByID(1001).costume.mstCostumeId);
		Assert.Equal(1001, Await<CostumeModel[]>(done => CostumeModel.Index(done)).First(c => c.mstCostumeId == 3).avatarId);
	}

	// Voluntary retirement of a member (her detail's retire button, the butler's OK, RetireConfirmWindow ->
	// EventRetire): she leaves the workers and raises the rank points, and signed in again she is not back among them.
	[Fact]
	public void RetiredMemberLeavesAndRaisesTheRankPoints()
	{
		Detail("Beth");
		Command("send AvatarDetailView(Clone) OnRetireButton", () => Shown<ButlerConfirmDialog>() != null);
		Command("send ButlerConfirmDialog(Clone) OnOKButtonClicked", () => Shown<RetireConfirmWindow>() != null);
		Command("send RetireConfirmWindow(Clone) OnOKButton", () => GameObject.Find("CutinRetire(Clone)") != null);
		Command("send CutinRetire(Clone) OnCloseButtonClicked", () => IngameState() == "Normal");
		var hud = HudFigures();

		SignInAgain();

		Assert.True(Reloaded(1002).retired);
		Assert.True(ReloadUser().status.rankPoint > 200);
		Assert.DoesNotContain(SingletonBehaviour<AvatarManager>.Instance.Workers, a => a.id == 1002);
		Assert.Equal(hud, HudFigures());
	}

	// The head retires and hands the house to the heir chosen (InheritSelectView -> EventRetireHead).
	[Fact]
	public void HeirBecomesHeadWhenTheHeadRetires()
	{
		var game = VeteranInTown();
		var ellen = game.Avatars.FindByID(1005);

		Await<CalculatedModel>(done => ellen.Inherit(done, message => { }));

		var avatars = Avatars();
		Assert.True(avatars.First(a => a.id == 1005).IsHead);
		Assert.True(avatars.First(a => a.id == 1001).retired);
	}

	// Forced retirement of a head without heirs: an heir taken from the candidates (EventForceRetireHead).
	[Fact]
	public void HeirFromTheCandidatesTakesOverTheHouse()
	{
		VeteranInTown();
		var candidates = Await<NpcAvatarModel[]>(done => AvatarModel.InheritanceCandidates(done, message => { }));
		var heir = Await<AvatarModel>(done => AvatarModel.InheritanceCreate(candidates[0], done));

		Await<CalculatedModel>(done => heir.Inherit(done, message => { }));

		var avatars = Avatars();
		Assert.True(avatars.First(a => a.id == heir.id).IsHead);
		Assert.True(avatars.First(a => a.id == 1001).retired);
		Assert.Equal(AvatarModel.Origin.Adopted, heir.origin);
	}

	// Adopting a child from the candidates (AdoptedChildSelectView).
	[Fact]
	public void AdoptedChildJoinsTheFamily()
	{
		VeteranInTown();
		var candidates = Await<NpcAvatarModel[]>(done => AvatarModel.AdoptionCandidates(done, message => { }));

		var child = Await<AvatarModel>(done => AvatarModel.AdoptionCreate(candidates[0], done));

		Assert.Equal(AvatarModel.Origin.Adopted, child.origin);
		Assert.Contains(Avatars(), a => a.id == child.id && a.IsAdopted);
		Assert.Equal(100, ReloadUser().Crystal);
	}

	// A candidate already taken cannot be adopted again; the view hears of it through onConflict.
	[Fact]
	public void AdoptingATakenCandidateReachesOnConflict()
	{
		VeteranInTown();
		var candidates = Await<NpcAvatarModel[]>(done => AvatarModel.AdoptionCandidates(done, message => { }));
		Await<AvatarModel>(done => AvatarModel.AdoptionCreate(candidates[0], done));
		string conflict = null;

		AvatarModel.AdoptionCreate(candidates[0], child => { }, message => conflict = message);

		Assert.True(Play.Until(() => conflict != null));
	}

	// A child for crystals: the butler menu's second entry, its help page, the couple picker's decide and the
	// crystal window's OK.
	[Fact]
	public void ConceptionPrayBringsABabyForItsPrice()
	{
		var window = PrayForABaby(out int price);

		window.OnOKButtonClicked();

		Assert.True(Play.Until(() => SingletonBehaviour<GameController>.Instance.User.Crystal == 100 - price));
		var baby = Avatars().Single(a => a.id > 1006 && a.motherId == 1002);
		Assert.Equal(1001, baby.fatherId);
		Assert.Equal(100 - price, ReloadUser().Crystal);
	}

	// With too few crystals no child comes; the crystal shop opens instead.
	[Fact]
	public void ConceptionPrayWithTooFewCrystalsOpensTheCrystalShop()
	{
		var window = PrayForABaby(out int price);
		SingletonBehaviour<GameController>.Instance.User.Crystal = price - 1;

		window.OnOKButtonClicked();

		Assert.True(Play.Until(() => Shown<DiamondChargeWindow>() != null));
		Assert.DoesNotContain(Avatars(), a => a.id > 1006 && a.motherId == 1002);
		Assert.Equal(100, ReloadUser().Crystal);
	}

	// The butler's fiancé: the butler menu's first entry, its help page, Ellen in the picker, the candidates
	// for crystals, then a proposal to one of them with the ring; the wedding's rank points (Noah's rank, 3, as the
	// player's: 30) stay after signing in again.
	[Fact]
	public void ButlerFianceMarriesTheChosenMember()
	{
		Butler().GetComponentsInChildren<ButlerMenuButton>()[0].OnClick();
		CloseSupplementalTutorial();
		Assert.True(Play.Until(() => Shown<AvatarSelectItem>() != null));
		Shown<AvatarSelectWindow>().OnDecideButton();
		Assert.True(Play.Until(() => Shown<ButlerUseCrystalWindow>() != null));
		Shown<ButlerUseCrystalWindow>().OnOKButtonClicked();
		Assert.True(Play.Until(() => Shown<ButlerBringFriendItem>() != null));

		Shown<ButlerBringFriendItem>(i => Texts(i).Contains("Noah")).OnProposalButton();
		Shown<ProposeApproachWindow>().OnOKButtonClicked();
		Assert.True(Play.Until(() => Shown<SelectRingWindow>() != null));
		Shown<SelectRingWindow>().OnRingButton();
		Command("send CutinProposeSuccess(Clone) OnCloseButtonClicked", () => GameObject.Find("CutinMarriage(Clone)") != null);
		Command("send CutinMarriage(Clone) OnCloseButtonClicked", () => Hud("rankPointLabel") == "30");

		Assert.True(Play.Until(() => Avatars().Any(a => a.name == "Noah" && a.spouseId == 1005)));
		Assert.Equal(100 - Mst.Instance.mstConfig.prices.fianceCandidates, ReloadUser().Crystal);
		SignInAgainKeepsTheHud();
	}

	// Passing on the butler's candidates: a proposal to one of them afterwards is refused.
	[Fact]
	public void PassedFianceCannotBeProposedTo()
	{
		VeteranInTown();
		var fiance = Await<FianceAvatarModel[]>(done => FianceAvatarModel.Candidates(1005).Subscribe(done)).First();
		Await(done => FianceAvatarModel.FriendPass(1005, done));
		string conflict = null;

		fiance.Propose(spouse => { }, message => conflict = message);

		Assert.True(Play.Until(() => conflict != null));
		Assert.Null(Reloaded(1005).spouseId);
	}

	// The butler menu (what the HUD's butler button opens) has its three entries; the third lists the
	// help pages seen, and one is shown again.
	[Fact]
	public void ButlerMenuReplaysAHelpPage()
	{
		var menu = Butler();
		var entries = menu.GetComponentsInChildren<ButlerMenuButton>();
		Assert.Equal(new[] { "ButlerBringFriend", "ConceptionPray", "SupplementalTutorialAgain" },
			entries.Select(e => Texts(e)[0].Split('.').Last()));

		entries[2].OnClick();
		Assert.True(Play.Until(() => Shown<SupplementalTutorialAgainButton>() != null));
		Shown<SupplementalTutorialAgainButton>().OnButtonTap();

		Assert.True(Play.Until(() => Shown<SupplementTutorialWindow>() != null));
		Assert.Contains("MyHouseTap", Texts(menu));
	}

	// Bring a friend: Noah, a candidate of the window shown at sign-in, proposed to with the dreamboat ring
	// held; the wedding brings the rank points of his rank (3, as the player's: 30), which signing in again keeps
	[Fact]
	public void NpcSpouseProposedToWithTheRingMarries()
	{
		Assert.True(Login("veteran", "Ingame"));
		Assert.True(Play.Until(() => { CloseNews(typeof(BringFriendWindow)); return Shown<BringFriendItem>() != null; }, 30));

		Command("send BringFriendWindow(Clone)/MainPanel/BringFriendView(Clone)/UIGrid/0001Prefab(Clone) OnProposalButton");
		Command("send AvatarListProposeWindow(Clone) OnOKButtonClicked", () => Shown<SelectRingWindow>() != null);
		Command("send SelectRingWindow(Clone) OnItemRingButton", () => Shown<ConfirmDialog>() != null);
		Command("send ConfirmDialog(Clone) OnOKButtonClicked", () => GameObject.Find("CutinProposeSuccess(Clone)") != null);
		Command("send CutinProposeSuccess(Clone) OnCloseButtonClicked", () => GameObject.Find("CutinMarriage(Clone)") != null);
		Command("send CutinMarriage(Clone) OnCloseButtonClicked", () => Hud("rankPointLabel") == "30");

		Assert.Equal(1005, Avatars().Single(a => a.name == "Noah").spouseId);
		Assert.Equal(0, ItemAmount(41));
		SignInAgainKeepsTheHud();
	}

	//======================================================================
	// Helpers
	//======================================================================

	static readonly string[] Names = { "Arthur", "Beth", "Cody", "Dora", "Ellen" };

	// What the labels under an object read.
	static string[] Texts(Component root)
	{
		return root.GetComponentsInChildren<UILabel>(true).Select(label => label.text).ToArray();
	}

	// The master ids of the traits or colours listed ("DNATRait_3" -> "3").
	static string Ids<T>(Component root) where T : Component
	{
		return string.Join(" ", root.GetComponentsInChildren<T>().Select(t => t.name.Split('_')[1]));
	}

	// The butler menu, as the HUD's butler button opens it.
	static ButlerMenuWindow Butler()
	{
		Home();
		var menu = SingletonBehaviour<UIManager>.Instance.PresentUI<ButlerMenuWindow>("ButlerMenuWindow");
		Assert.True(Play.Until(() => menu.GetComponentsInChildren<ButlerMenuButton>().Length == 3));
		return menu;
	}

	// Up to the crystal window: the butler menu's second entry, its help page and the couple picker's decide.
	static UseDiamondWindow PrayForABaby(out int price)
	{
		Butler().GetComponentsInChildren<ButlerMenuButton>()[1].OnClick();
		CloseSupplementalTutorial();
		Assert.True(Play.Until(() => Shown<MarriedCoupleSelectItem>() != null));
		Shown<MarriedCoupleSelectWindow>().OnDecideButton();
		Assert.True(Play.Until(() => Shown<UseDiamondWindow>() != null));
		price = Field<int>(Shown<UseDiamondWindow>(), "needCrystal");
		return Shown<UseDiamondWindow>();
	}

	// Up to the crystal window: Cody (a baby) from Arthur's family list, the Future button and its popup, the
	// DNA scene's mouth tab, the second mouth and the decide button.
	static DNAManipulateConfirmWindow ManipulateCodysMouth()
	{
		var detail = Detail("Arthur");
		detail.OnFamilyButton();
		Assert.True(Play.Until(() => Shown<FamilyListItem>(i => Texts(i).Contains("Cody")) != null));
		Shown<FamilyListItem>(i => Texts(i).Contains("Cody")).OnTap();
		detail.OnFutureButton();
		Shown<DNAManipulateConfirm>().OnManipulate();
		Assert.True(Play.Until(() => SceneController.Current is DNAManipulateController && SingletonBehaviour<DNACommon>.Instance.IsInitialized, 30));
		var dna = (DNAManipulate)SingletonBehaviour<DNACommon>.Instance;
		dna.OnMouthTab();
		dna.GetComponentsInChildren<DNATrait>().Single(t => t.name == "DNATRait_6").OnTraitButton();
		dna.OnDecidedButton();
		return Shown<DNAManipulateConfirmWindow>();
	}

	// What UIAvatarAbilities' clarify button does: a UseDiamondWindow for the price, whose payment clarifies.
	static UseDiamondWindow ClarifyWithCrystals(AvatarModel avatar)
	{
		int needCrystal = CrystalCalculator.AvatarClarify;
		var window = UseDiamondWindow.Generate("clarify", needCrystal, "OK", "Cancel", string.Empty);
		window.onUseCrystal = applyMethod => avatar.Clarify(() => {
			applyMethod(needCrystal, Vector3.zero);
			avatar.clarified = true;
		});
		return window;
	}

}
