using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using Xunit;
using static Play;

// Settings, push notices, crystals, popularity, achievements, friends, visits,
// the family tree, the shop, external links and the Facebook link.
public class SocialTests
{
	// The settings' name change is sent and shown back
	[Fact]
	public void RenamingInSettingsChangesTheNicknameOnTheServer()
	{
		var view = OpenSettings();

		Field<UIInput>(view, "nameInput").value = "Tsugumi";
		view.OnNameChangeButtonClicked();

		Assert.True(Play.Until(() => Shown<ConfirmDialog>(d => Label(d) == "Setting.UserName.Confirm.Success") != null));
		Assert.Equal("Tsugumi", ReloadUser().nickname);
		Shown<ConfirmDialog>(d => Label(d) == "Setting.UserName.Confirm.Success").OnOKButtonClicked();
		Assert.Equal("Tsugumi", Field<UIInput>(view, "nameInput").value);
	}

	// A blank name is refused locally and the stored one comes back
	[Fact]
	public void BlankNameInSettingsIsRefusedAndTheOldNameRestored()
	{
		var view = OpenSettings();
		string before = SingletonBehaviour<GameController>.Instance.User.nickname;

		Field<UIInput>(view, "nameInput").value = "  ";
		view.OnNameChangeButtonClicked();
		Shown<ConfirmDialog>(d => Label(d) == "Setting.UserName.NoChange").OnOKButtonClicked();

		Assert.Equal(before, Field<UIInput>(view, "nameInput").value);
		Assert.Equal(before, ReloadUser().nickname);
	}

	// Push notice preferences list their kinds under category headings
	[Fact]
	public void PushNoticeViewListsTheKindsUnderTheirCategories()
	{
		var view = OpenSettings();

		view.OnPushNoticeButtonClicked();
		Assert.True(Play.Until(() => Shown<PushNoticeItem>() != null));

		var grid = Field<UIGrid>(Shown<PushNoticeView>(), "itemGrid").transform;
		var rows = Enumerable.Range(0, grid.childCount).Select(i => grid.GetChild(i)).OrderBy(t => t.name).ToList();
		var headings = rows.Select(r => r.GetComponents<PushNoticeSubtitle>().FirstOrDefault()).Where(h => h != null).Select(h => Field<UILabel>(h, "label").text);
		var kinds = rows.Select(r => r.GetComponents<PushNoticeItem>().FirstOrDefault()).Where(i => i != null).ToList();
		Assert.Equal(new[] { "PushNoticeView.CategoryAvatar", "PushNoticeView.CategoryFarm", "PushNoticeView.CategoryEvent" }, headings);
		Assert.Equal(12, kinds.Count);
		Assert.Equal(PushNoticeView.Type.NoticeEvent, Field<PushNoticeView.Type>(kinds.Last(), "type"));
	}

	// The contact page opens with the user's code, name and contact id from the server
	[Fact]
	public void ContactButtonOpensTheContactPageWithTheContactCode()
	{
		var view = OpenSettings();
		string user = SingletonBehaviour<GameController>.Instance.User.userCode;

		string opened = OpenedUrls(() => {
			view.OnQuestionButtonClicked();
			Play.Until(() => false, 0.5);
		});

		Assert.Contains(OfficialSite.ContactURL + "?user_code=" + user, opened);
		Assert.Contains("&contact_id=" + user, opened);
	}

	// The LINE invitation opens LINE's share page with a message carrying the player's invitation code from the server
	[Fact]
	public void LineInvitationSharesTheInvitationCode()
	{
		var view = OpenSettings();
		string code = (string)GameServer.Server.Store.Player["invitationCode"];

		string opened = OpenedUrls(() => {
			view.OnInviteInLine();
			Play.Until(() => false, 0.5);
		});

		Assert.StartsWith("http://line.me/R/msg/text/?", opened);
		Assert.Contains(code, opened);
	}

	// The settings' Facebook button signs in (the stand-in account), links it and syncs its friends on the
	// server; pressed again it unlinks
	[Fact]
	public void FacebookButtonLinksSyncsFriendsAndUnlinks()
	{
		Home();
		SingletonBehaviour<UIManager>.Instance.PresentUI<SettingWindow>("SettingWindow");
		Assert.True(Play.Until(() => Shown<SettingView>() != null));
		var button = Field<GameObject>(Shown<SettingView>(), "SNSConfig").GetComponent<FacebookButton>();
		var player = GameServer.Server.Store.Player;
		Assert.True(Play.Until(() => Field<UIButton>(button, "facebookButton").isEnabled));

		button.OnFacebookButtonClicked();

		Assert.True(Play.Until(() => player["socialFriends"] != null && player["socialFriends"].Count() == 2));
		Assert.Equal(FB.AccessToken, (string)player["socialLink"]["accessToken"]);
		Assert.True(Field<GameObject>(button, "facebookCheck").activeSelf);
		Assert.True(Play.Until(() => Field<ScreenLock>(SingletonBehaviour<UIManager>.Instance, "screenLock") == null));

		button.OnFacebookButtonClicked();

		Assert.True(Play.Until(() => player["socialLink"].Type == Newtonsoft.Json.Linq.JTokenType.Null));
		Assert.False(FB.IsLoggedIn);
		Assert.True(Play.Until(() => !Field<GameObject>(button, "facebookCheck").activeSelf));
	}

	// The purchase history reloads the user and shows the paid and free crystals
	[Fact]
	public void PurchaseHistoryReloadsTheCrystalBalance()
	{
		Home();
		SingletonBehaviour<UIManager>.Instance.PresentUI<SettingWindow>("SettingWindow");
		Assert.True(Play.Until(() => Shown<SettingView>() != null));

		var known = IngameController.Instance.User.status;

		Shown<SettingView>().OnPurchaseHistoryButtonClicked();

		var history = Shown<PurchaseHistoryView>();
		Assert.Equal("", Field<UILabel>(history, "freeCrystalLabel").text);
		Assert.True(Play.Until(() => Field<UILabel>(history, "freeCrystalLabel").text != ""));
		Assert.Equal("PurchaseHistoryView.CrystalAmount 0", Field<UILabel>(history, "purchaseCrystalLabel").text);
		Assert.Equal("PurchaseHistoryView.CrystalAmount 100", Field<UILabel>(history, "freeCrystalLabel").text);
		Assert.NotSame(known, IngameController.Instance.User.status);
		Assert.Equal(0, IngameController.Instance.User.status.paidCrystal);
		Assert.Equal(100, IngameController.Instance.User.status.freeCrystal);
		Assert.Null(Field<ScreenLock>(SingletonBehaviour<UIManager>.Instance, "screenLock"));
	}

	// Buying crystals: the store answers unpaid, so the purchase is cancelled and nothing is credited
	[Fact]
	public void BuyingCrystalsUnpaidCreditsNothing()
	{
		Home();
		int crystal = SingletonBehaviour<GameController>.Instance.User.Crystal;
		IngameController.Instance.IngameUIRoot.OnChargeButtonClicked();
		Assert.True(Play.Until(() => Shown<AgeVerificationView>() != null));

		Shown<AgeVerificationView>().OnOver20ButtonClicked();
		Assert.True(Play.Until(() => Shown<DiamondChargeContent>() != null));
		Shown<DiamondChargeContent>(c => c.Product.productId == "com.example.game.crystal100").OnButtonClicked();

		Assert.True(Play.Until(() => Shown<ConfirmDialog>(d => Label(d) == "GameController.Crystal.Cancel.Message") != null));
		Assert.Equal(crystal, SingletonBehaviour<GameController>.Instance.User.Crystal);
		Assert.Equal(crystal, ReloadUser().Crystal);
	}

	// For a player under 16, products past this month's limit of 5000 are disabled
	[Fact]
	public void UnderSixteenCannotPickProductsPastTheMonthlyLimit()
	{
		Home();
		IngameController.Instance.IngameUIRoot.OnChargeButtonClicked();
		Assert.True(Play.Until(() => Shown<AgeVerificationView>() != null));

		Shown<AgeVerificationView>().OnUnder16ButtonClicked();
		Shown<ConfirmDialog>().OnOKButtonClicked();

		Assert.True(Play.Until(() => UnityEngine.Object.FindObjectsOfType<DiamondChargeContent>().Length == 3));
		Assert.False(Field<UIButton>(Shown<DiamondChargeContent>(c => c.Product.productId == "com.example.game.crystal5000"), "button").isEnabled);
		Assert.True(Field<UIButton>(Shown<DiamondChargeContent>(c => c.Product.productId == "com.example.game.crystal500"), "button").isEnabled);
	}

	// The popularity window shows the player's friends, bookmarks and visitors
	[Fact]
	public void PopularityWindowShowsTheCounts()
	{
		Home();

		IngameController.Instance.IngameUIRoot.OnPopularityUIClicked();

		var window = Shown<PopularityWindow>();
		Assert.Equal("1", Field<UILabel>(window, "friendNumLabel").text);
		Assert.Equal("0", Field<UILabel>(window, "bookmarkNumLabel").text);
		Assert.Equal("0", Field<UILabel>(window, "visitorNumLabel").text);
	}

	// A visit from the friend list counts on the server too: home again, "Visit neighbours" is collectable;
	// collecting it gives the crystals and the next grade on the server
	[Fact]
	public void AVisitCountsTowardsItsAchievementAndCollectingGivesTheNextGrade()
	{
		Home();
		int crystal = ReloadUser().Crystal;
		VisitHanna();
		BackHome();

		var visits = OpenAchievement(6);
		Assert.True(Field<UIButton>(visits(), "collectButton").gameObject.activeSelf);
		Assert.False(Field<GameObject>(visits(), "nonattainment").activeSelf);
		visits().OnCollectButtonTap();

		// The button comes back once the server has answered.
		Assert.True(Play.Until(() => Field<UIButton>(visits(), "collectButton").isEnabled));
		Assert.Equal(2, ReloadUser().achievementTrackers.Find(t => t.mstAchievementId == 6).grade);
		Assert.Equal(crystal + 2, ReloadUser().Crystal);
	}

	// A grade the server has not counted to is refused (the client's error window); no crystals, same grade
	[Fact]
	public void AnAchievementNotReachedOnTheServerIsRefused()
	{
		Home();
		int crystal = ReloadUser().Crystal;
		// Counted in the client's memory only: no proposal was sent.
		IngameController.Instance.Achieve(MstAchievement.Category.SendProposal);

		OpenAchievement(1)().OnCollectButtonTap();

		Assert.True(Play.Until(() => Shown<ErrorWindow>() != null));
		Assert.Equal(1, ReloadUser().achievementTrackers.Find(t => t.mstAchievementId == 1).grade);
		Assert.Equal(crystal, ReloadUser().Crystal);
	}

	// A received friend request is accepted from the friend list; the friend joins the companions
	[Fact]
	public void AcceptingAFriendRequestAddsTheCompanion()
	{
		Home();
		OpenFriendList();

		Shown<FriendTab>().OnReceivedTab();
		Assert.True(Play.Until(() => Shown<FriendAvatarItem>(i => Player(i).nickname == "Ivan") != null));
		Shown<FriendAvatarItem>(i => Player(i).nickname == "Ivan").OnAcceptButton();
		Shown<ConfirmDialog>().OnOKButtonClicked();

		Assert.True(Play.Until(() => SingletonBehaviour<GameController>.Instance.User.popularity.friendCount == 2));
		Assert.Contains(FriendsOnServer(), f => f.toUser.nickname == "Ivan");
		Assert.Null(Shown<FriendAvatarItem>(i => Player(i).nickname == "Ivan" && Field<FriendRequestModel>(i, "requestModel") != null));
	}

	// A tab left before its rows came stays left: the companions asked for, then the bookmarks (already
	// listed) shown again at once; the companions' reply does not take their place
	[Fact]
	public void ALateReplyForATabLeftMeanwhileLeavesTheShownTab()
	{
		Home();
		var list = OpenFriendList();
		Tab(list, "bookmarkToggle", list.OnBookmarkButton);
		Assert.True(Play.Until(() => Shown<FriendAvatarItem>() != null));

		Tab(list, "tugutomoToggle", list.OnTugutomoButton);
		Tab(list, "bookmarkToggle", list.OnBookmarkButton);

		Assert.True(Play.Until(() => Field<System.Collections.Generic.List<FriendModel>>(list, "tugutomoModels").Count > 0));
		Assert.Null(Shown<FriendAvatarItem>(i => Player(i).nickname == "Hanna"));
		Assert.Equal(4, UnityEngine.Object.FindObjectsOfType<FriendAvatarItem>().Length);
	}

	// Visiting a companion's town with one of the family (the friend list's companions, the visit button,
	// then the avatar picker), then going back home
	[Fact]
	public void VisitingACompanionAndComingBackHome()
	{
		Home();
		int points = Matching().currentVisitPoint;

		VisitHanna();

		Assert.False(IngameController.IsHome);
		Assert.Equal("Hanna", IngameController.Instance.User.nickname);
		Assert.Equal(points - 1, Matching().currentVisitPoint);
		BackHome();
		Assert.Equal(SingletonBehaviour<GameController>.Instance.User.nickname, IngameController.Instance.User.nickname);
	}

	// On a neighbour's field the bookmark toggle bookmarks the neighbour on the server, with no notice (its
	// button is disabled below the limit), and a second tap takes the bookmark back
	[Fact]
	public void BookmarkToggleOnANeighboursFieldBookmarksThem()
	{
		Home();
		VisitHanna();

		Play.Command("tap IngameUIRoot/UIToggle", () => Bookmarks().Any(f => f.toUserId == 2));
		Assert.Equal(5, Bookmarks().Length);
		Assert.Null(Shown<ConfirmDialog>(d => Label(d) == "ブックマークに空きがありません"));
		Play.Command("tap IngameUIRoot/UIToggle", () => Bookmarks().Length == 4);
	}

	// At the rank's bookmark limit (five) the toggle refuses one more, and its button shows the notice
	[Fact]
	public void BookmarkLimitRefusesOneMore()
	{
		Home(plant: () => GameServer.Server.Store.List("friends").Add(new Newtonsoft.Json.Linq.JObject { ["id"] = 9009, ["category"] = "Bookmark", ["fromUserId"] = 1, ["toUserId"] = 3 }));
		VisitHanna();

		Play.Command("tap IngameUIRoot/UIToggle", () => Shown<ConfirmDialog>(d => Label(d) == "ブックマークに空きがありません") != null);

		Assert.Equal(5, IngameController.Instance.User.relationship.bookmarkCount);
		Assert.DoesNotContain(Bookmarks(), f => f.toUserId == 2);
		Assert.False(Field<UIToggle>(IngameController.Instance.IngameUIRoot, "bookmarkToggle").enabled);
	}

	// The block list tab lists the blocked player; unblocking removes the block on the server
	[Fact]
	public void BlockListUnblocksTheBlockedPlayer()
	{
		Home();
		var list = OpenFriendList();

		Tab(list, "blockListToggle", list.OnBlockListButton);
		Assert.True(Play.Until(() => Shown<FriendAvatarItem>(i => Player(i).nickname == "Ivan") != null));
		Shown<FriendAvatarItem>(i => Player(i).nickname == "Ivan").OnCancelBlockButton();
		Shown<ColorMessageConfirmDialog>().OnOKButtonClicked();

		Assert.True(Play.Until(() => Shown<FriendInventoryItem>() != null));
		Assert.Empty(Await<FriendModel[]>(done => ProposalBlockUserModel.Index(1, (users, pages) => done(users))));
	}

	// The other tab visits a random neighbour for a visit point, and back home refills the points for crystals
	[Fact]
	public void RandomNeighbourCostsAVisitPointAndCrystalsRefillThem()
	{
		Home();
		int crystal = ReloadUser().Crystal;
		var list = OpenFriendList();
		Tab(list, "otherToggle", list.OnOtherButton);
		Assert.True(Play.Until(() => Other() != null && Field<UIButton>(Other(), "gotoOtherButton").isEnabled));

		VisitBy(Other().OnGotoOtherButton);
		Assert.False(IngameController.IsHome);
		Assert.Equal(4, Matching().currentVisitPoint);
		BackHome();
		list = OpenFriendList();
		Tab(list, "otherToggle", list.OnOtherButton);
		Assert.True(Play.Until(() => Other() != null && Field<UIButton>(Other(), "recoverButton").isEnabled));
		Other().OnRecoverButton();
		Shown<UseDiamondWindow>().OnOKButtonClicked();

		Assert.True(Play.Until(() => Matching().currentVisitPoint == 5));
		Assert.Equal(crystal - CrystalCalculator.RecoverVisitPoint, ReloadUser().Crystal);
	}

	// Searching one's own code is refused with its notice, not a connection error
	[Fact]
	public void SearchingOnesOwnCodeIsRefused()
	{
		Home();
		OpenFriendList();
		Shown<FriendTab>().OnSentTab();
		Assert.True(Play.Until(() => Shown<FriendSearchItem>() != null));

		Field<UIInput>(Shown<FriendSearchItem>(), "codeInput").value = SingletonBehaviour<GameController>.Instance.User.userCode;
		Shown<FriendSearchItem>().OnSearchButton();

		Assert.True(Play.Until(() => Shown<ConfirmDialog>(d => Label(d) == "FriendList.Search.Myself") != null));
		Assert.Null(Shown<ErrorWindow>());
	}

	// The family tree scene shows the family's records, and a member's detail from a tap on one; back returns
	// to the town
	[Fact]
	public void FamilyTreeShowsTheFamilyAndBackReturnsHome()
	{
		Home();

		IngameController.Instance.IngameUIRoot.OnFamilyTreeButtonClicked();

		Assert.True(Play.Until(() => SceneController.Current is FamilyTreeController && SceneController.Current.Loaded, 20));
		var names = UnityEngine.Object.FindObjectsOfType<FamilyRecord>().Select(r => Field<UILabel>(r, "avatarNameLabel").text).ToList();
		Assert.Contains("Arthur", names);
		Assert.Contains("Beth", names);
		Assert.Contains("Cody", names);
		// A record loads its member once drawn; a tap on it opens the member's detail.
		var cody = UnityEngine.Object.FindObjectsOfType<FamilyRecord>().Single(r => Field<UILabel>(r, "avatarNameLabel").text == "Cody");
		Assert.True(Play.Until(() => Field<AvatarModel>(cody, "avatarModel") != null));
		cody.OnScopeTapped();
		Assert.True(Play.Until(() => Shown<FamilyTreeAvatarDetailView>() != null));
		Assert.Contains("Cody", Shown<FamilyTreeAvatarDetailView>().GetComponentsInChildren<UILabel>().Select(l => l.text));
		SceneController.Current.Escape();
		Assert.True(Play.Until(() => IngameController.Instance != null && IngameController.Instance.Loaded, 20));
	}

	// A decoration bought in the shop is placed on the field and built on the server
	[Fact]
	public void ADecorationBoughtInTheShopIsPlacedAndBuilt()
	{
		Home();
		int money = SingletonBehaviour<GameController>.Instance.User.Money;
		int before = ServerState().facilities.Count(f => f.mstFacilityId == 31);
		IngameController.Instance.IngameUIRoot.OnShopButton();
		var shop = Shown<Shop>();
		shop.OnSelectCategory("Decoration");
		var item = Shown<Shop.MenuItem>(i => Field<MstShop>(i, "mst").purchasableId == 31);
		int price = Field<MstShop>(item, "mst").Price(before);

		item.OnClick();
		Assert.True(Play.Until(() => Shown<TransferUI>() != null));
		Shown<TransferUI>().OnMoveEnd();

		Assert.True(Play.Until(() => ServerState().facilities.Count(f => f.mstFacilityId == 31) == before + 1, 5));
		Assert.Equal(money - price, SingletonBehaviour<GameController>.Instance.User.Money);
		// The price falls from the HUD, which then counts down to the new money.
		Assert.True(Play.Until(() => Hud("moneyLabel") == (money - price).ToString(), 5));
		Assert.True(Play.Until(() => shop.CurrentStatus == Shop.Status.Open));

		// A second bench comes out on the same spot: it is refused with a notice and goes back unbought.
		Shown<Shop.MenuItem>(i => Field<MstShop>(i, "mst").purchasableId == 31).OnClick();
		Assert.True(Play.Until(() => Shown<TransferUI>() != null));
		var mockup = Shown<TransferUI>().Facility;
		Shown<TransferUI>().OnMoveEnd();
		Assert.Equal("スペースがありません", Field<UILabel>(Shown<FieldMessage>(), "label").text);
		Assert.True(Play.Until(() => mockup == null && Shown<TransferUI>() == null && shop.CurrentStatus == Shop.Status.Open));
		Assert.Equal(before + 1, ServerState().facilities.Count(f => f.mstFacilityId == 31));
		Assert.Equal(money - price, SingletonBehaviour<GameController>.Instance.User.Money);
	}

	// A wooden fence (a fence's own class) bought for crystals is set out, and the crystals fall from the HUD
	[Fact]
	public void AFenceBoughtForCrystalsIsSetOutAndItsPriceReachesTheHud()
	{
		Home();
		int crystals = SingletonBehaviour<GameController>.Instance.User.Crystal;
		IngameController.Instance.IngameUIRoot.OnShopButton();
		var shop = Shown<Shop>();
		shop.OnSelectCategory("Decoration");
		Shown<Shop.MenuItem>(i => Field<MstShop>(i, "mst").purchasableId == 34).OnClick();
		Assert.True(Play.Until(() => Shown<TransferUI>() != null));
		Shown<TransferUI>().OnMoveEnd();
		Assert.True(Play.Until(() => ServerState().facilities.Any(f => f.mstFacilityId == 34), 5));
		Assert.True(Play.Until(() => Hud("diamondLabel") == (crystals - 1).ToString(), 5));
		Assert.True(Play.Until(() => shop.CurrentStatus == Shop.Status.Open));
	}

	// The beginner's help opens only after its dialog is confirmed
	[Fact]
	public void BeginnerButtonOpensTheHelpOnlyWhenConfirmed()
	{
		Home();
		var beginner = Field<BeginnerButton>(IngameController.Instance.IngameUIRoot, "beginnerButton");

		string cancelled = OpenedUrls(() => {
			beginner.OnClick();
			Shown<ConfirmDialog>(d => Label(d) == "BeginnerButton.Confirm.Message").OnCancelButtonClicked();
			Play.Until(() => false, 0.3);
		});
		string confirmed = OpenedUrls(() => {
			beginner.OnClick();
			Shown<ConfirmDialog>(d => Label(d) == "BeginnerButton.Confirm.Message").OnOKButtonClicked();
			Play.Until(() => false, 0.3);
		});

		Assert.Equal("", cancelled);
		Assert.Equal(OfficialSite.HelpURL, confirmed);
	}

	// The Lobi button opens the community page once confirmed
	[Fact]
	public void LobiButtonOpensTheCommunityPage()
	{
		Home();

		string opened = OpenedUrls(() => {
			IngameController.Instance.IngameUIRoot.OnLobiButtonClicked();
			Shown<ConfirmDialog>(d => Label(d) == "IngameUIRoot.LobiButton.Dialog.Message").OnOKButtonClicked();
			Play.Until(() => false, 0.3);
		});

		Assert.Equal(OfficialSite.LobiURL, opened);
	}

	//======================================================================
	// Helpers
	//======================================================================
	// The friend list opened from the HUD, its first tab's rows shown.
	static FriendListView OpenFriendList()
	{
		IngameController.Instance.IngameUIRoot.OnFriendButtonClicked();
		if (Play.Until(() => Shown<SupplementTutorialWindow>() != null, 2)) CloseSupplementalTutorial();
		Assert.True(Play.Until(() => Listed(Shown<FriendListView>())));
		return Shown<FriendListView>();
	}

	// A tab of the friend list, as its toggle's click calls it.
	static void Tab(FriendListView list, string toggle, Action handler)
	{
		UIToggle.current = Field<UIToggle>(list, toggle);
		UIToggle.current.value = true;
		handler();
		UIToggle.current = null;
	}

	// The achievements window opened from the HUD; its item of the achievement, once listed.
	static Func<AchievementItem> OpenAchievement(int mstAchievementId)
	{
		UnityEngine.Object.FindObjectsOfType<AchievementButton>().Single().OnAchievementButtonClicked();
		CloseSupplementalTutorial();
		Func<AchievementItem> item = () => Shown<AchievementItem>(i => Field<AchievementTrackerModel>(i, "trackerModel").mstAchievementId == mstAchievementId);
		Assert.True(Play.Until(() => item() != null));
		return item;
	}

	// The companion Hanna's field, visited from the friend list (with the visitor named, if one is); the home field left.
	internal static IngameController VisitHanna(string visitor = null)
	{
		var list = OpenFriendList();
		Tab(list, "tugutomoToggle", list.OnTugutomoButton);
		Assert.True(Play.Until(() => Shown<FriendAvatarItem>(i => Player(i).nickname == "Hanna") != null));
		return VisitBy(Shown<FriendAvatarItem>(i => Player(i).nickname == "Hanna").OnGotoOtherButton, visitor);
	}

	// A visit from the button's handler, with the visitor (or one of the family) picked.
	static IngameController VisitBy(Action visit, string visitor = null)
	{
		var home = IngameController.Instance;
		visit();
		Assert.True(Play.Until(() => Shown<AvatarSelectItem>() != null));
		Shown<AvatarSelectItem>(i => visitor == null || i.avatar.name == visitor).OnTap();
		Shown<AvatarSelectWindow>().OnDecideButton();
		Assert.True(Play.Until(() => NewField(home), 20));
		return home;
	}

	// The HUD's home button on a neighbour's field.
	internal static void BackHome()
	{
		var away = IngameController.Instance;
		IngameController.Instance.IngameUIRoot.OnHomeButtonClicked();
		Assert.True(Play.Until(() => NewField(away) && IngameState() == "Normal", 30));
		Assert.True(IngameController.IsHome);
	}

	// The other tab's item, once it has the server's visit points.
	static FriendOtherItem Other()
	{
		return Shown<FriendOtherItem>(i => Field<NeighborMatchingModel>(i, "model") != null);
	}

	// The player's bookmarks as the server now has them.
	static FriendModel[] Bookmarks()
	{
		return Await<FriendModel[]>(done => FriendModel.BookmarkUsers(done));
	}

	// The friend list has its first tab's rows (its loading icon is gone).
	static bool Listed(FriendListView view)
	{
		return view != null && Field<bool>(view, "initialized") && Field<GameObject>(view, "loadingIcon").transform.childCount == 0;
	}

	static PlayerModel Player(FriendAvatarItem item)
	{
		return Field<PlayerModel>(item, "playerModel");
	}

	// Another Ingame scene than the one left has loaded.
	static bool NewField(IngameController left)
	{
		return IngameController.Instance != null && IngameController.Instance != left && IngameController.Instance.Loaded;
	}

	// The player's whole state as the server now has it, through the model the game signs in with.
	static ModernizeModel ServerState()
	{
		ModernizeModel state = null;
		ModernizeModel.Load(m => state = m);
		Assert.True(Play.Until(() => state != null));
		return state;
	}

	// The visit points as the server now has them (GET /api/neighbor/matching).
	static NeighborMatchingModel Matching()
	{
		NeighborMatchingModel matching = null;
		NeighborMatchingModel.Matching(SingletonBehaviour<GameController>.Instance.User, m => matching = m);
		Assert.True(Play.Until(() => matching != null));
		return matching;
	}

	// The companions (game friends) as the server now has them.
	static FriendModel[] FriendsOnServer()
	{
		FriendModel[] friends = null;
		FriendModel.GameUsers(1, (models, pages) => friends = models);
		Assert.True(Play.Until(() => friends != null));
		return friends;
	}

	// A signed-in player with the settings window open, as the HUD's settings button opens it.
	static SettingView OpenSettings()
	{
		Assert.True(Play.Login("new", "Prologue"));
		SingletonBehaviour<UIManager>.Instance.PresentUI<SettingWindow>("SettingWindow");
		Assert.True(Play.Until(() => Shown<SettingView>() != null));
		return Shown<SettingView>();
	}

	// The URLs opened while act ran: Application.OpenURL prints "[OpenURL] url".
	static string OpenedUrls(Action act)
	{
		return string.Join("\n", Printed(act).Split('\n').Where(l => l.StartsWith("[OpenURL] ")).Select(l => l.Substring(10).Trim()));
	}

	// What the program printed while act ran.
	static string Printed(Action act)
	{
		var seen = new StringWriter();
		var original = Console.Out;
		Console.SetOut(new Tee(original, seen));
		try
		{
			act();
		}
		finally
		{
			Console.SetOut(original);
		}
		return seen.ToString();
	}

	sealed class Tee : TextWriter
	{
		readonly TextWriter a, b;
		public Tee(TextWriter a, TextWriter b) { this.a = a; this.b = b; }
		public override Encoding Encoding { get { return a.Encoding; } }
		public override void Write(char value) { lock (this) { a.Write(value); b.Write(value); } }
		public override void Write(string value) { lock (this) { a.Write(value); b.Write(value); } }
		public override void WriteLine(string value) { lock (this) { a.WriteLine(value); b.WriteLine(value); } }
	}


	static string Label(ConfirmDialog dialog)
	{
		return dialog.DescriptionLabel.text;
	}

}
