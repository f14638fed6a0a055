using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static Play;

// Title settings, device transfer, terms and prologue, the first family, the tutorial,
// error dialogs and leaving the app.
public class AccountTests
{
	// Title settings, cache clear
	[Fact]
	public void CacheClearFromTitleSettingsEndsWithItsNoticeAndUnlocksInput()
	{
		Play.Start("new");
		GameObject.Find("TitleController").SendMessage("OnTitleSettingButton");
		Assert.True(Play.Until(() => Shown<TitleSettingView>() != null));

		Shown<TitleSettingView>().OnCacheClearButton();
		Shown<AttentionConfirmDialog>().OnOKButtonClicked();

		Assert.True(SceneController.Current.IsInputLocked);
		Assert.True(Play.Until(() => Shown<ConfirmDialog>(d => Label(d) == "TitleSettingView.Confirm.Message") != null, 10));
		Assert.False(SceneController.Current.IsInputLocked);
	}

	// Device transfer by code, entered on the title screen
	[Fact]
	public void LinkingCodeOnTheTitleLinksTheDeviceAndReturnsToTitle()
	{
		Play.Start("veteran");
		GameObject.Find("TitleController").SendMessage("OnTitleSettingButton");
		Assert.True(Play.Until(() => Shown<TitleSettingView>() != null));
		Shown<TitleSettingView>().OnModelChangeButton();
		var input = Shown<ModelChangeCodeInputView>();

		Field<UIInput>(input, "codeInput").value = "LINK0001";
		input.OnDecideButton();
		Shown<ColorMessageConfirmDialog>().OnOKButtonClicked();

		Assert.True(Play.Until(() => Shown<ConfirmDialog>(d => Label(d) == "ModelChangeCodeInputView.ModelChange.Complete") != null));
		Shown<ConfirmDialog>(d => Label(d) == "ModelChangeCodeInputView.ModelChange.Complete").OnOKButtonClicked();
		Assert.True(Play.Until(() => SceneController.Current is TitleController && SceneController.Current.Loaded && Shown<TitleSettingView>() == null));
	}

	// A code that matches no player is refused with the server's message
	[Fact]
	public void WrongLinkingCodeShowsTheServersRefusal()
	{
		Play.Start("veteran");
		GameObject.Find("TitleController").SendMessage("OnTitleSettingButton");
		Assert.True(Play.Until(() => Shown<TitleSettingView>() != null));
		Shown<TitleSettingView>().OnModelChangeButton();
		var input = Shown<ModelChangeCodeInputView>();

		Field<UIInput>(input, "codeInput").value = "NOSUCHCODE";
		input.OnDecideButton();
		Shown<ColorMessageConfirmDialog>().OnOKButtonClicked();

		Assert.True(Play.Until(() => Shown<ConfirmDialog>(d => Label(d) == "The code does not match any player.") != null));
		Assert.Null(Shown<ErrorWindow>());
	}

	// The own code is shown from the settings' model change menu
	[Fact]
	public void CodeCheckViewShowsTheOwnLinkingCode()
	{
		Assert.True(Play.Login("new", "Prologue"));
		SingletonBehaviour<UIManager>.Instance.PresentUI<SettingWindow>("SettingWindow");
		Assert.True(Play.Until(() => Shown<SettingView>() != null));

		Shown<SettingView>().OnModelChangeButtonClicked();
		Shown<ModelChangeMenuView>().OnCordConfirmationButton();

		Assert.True(Play.Until(() => Field<UILabel>(Shown<CodeCheckView>(), "codeLabel").text == "LINK0001"));
	}

	// Terms of service, the prologue ending by itself (its clip's end), next_state to avatar creation
	[Fact]
	public void AgreeingToTheTermsPlaysThePrologueToItsEndAndMovesToAvatarCreate()
	{
		Assert.True(Play.Login("new", "Prologue"));
		Assert.True(Play.Until(() => Shown<TOSWindow>() != null && Field<UIButton>(Shown<TOSWindow>(), "okButton").isEnabled));
		Assert.Contains("Terms", Field<UILabel>(Shown<TOSWindow>(), "text").text);

		Shown<TOSWindow>().OnAgreeButton();

		Assert.True(Play.Until(() => Application.loadedLevelName == "AvatarCreate" && SceneController.Current.Loaded));
		Assert.Equal(UserTutorialStatus.AvatarCreate, ReloadUser().tutorialState);
	}

	// The first family: gender, checked name, head candidates, created avatars, into the game
	[Fact]
	public void AvatarCreationMakesTheNamedFamilyAndEndsTheStep()
	{
		ToAvatarCreate();

		CreateFamily("Hanako");

		var created = Field<AvatarModel[]>(Shown<BrotherView>(), "avatarModels");
		Assert.Equal(AvatarModel.Gender.Female, created.Single(a => a.isHead).gender);
		// The brother view shows each created avatar in its place, and its OK opens once all are ready.
		Assert.True(Play.Until(() => Field<UIButton>(Shown<BrotherView>(), "okButton").isEnabled));
		Assert.Equal(created.Length, Field<GameObject[]>(Shown<BrotherView>(), "uiAvatarPos").Count(p => p.GetComponentsInChildren<UIAvatar>().Length == 1));
		Assert.Equal("Hanako", SingletonBehaviour<GameController>.Instance.User.nickname);
		Assert.Equal(UserTutorialStatus.Seed1, ReloadUser().tutorialState);
		Shown<BrotherView>().OnOkButton();
		Shown<AvatarCreateStartView>().OnOkButton();
		Assert.True(Play.Until(() => Application.loadedLevelName == "Ingame"));
	}

	// A blank name is refused before any request
	[Fact]
	public void BlankFamilyNameIsRefusedWithANotice()
	{
		ToAvatarCreate();
		Assert.True(Play.Until(() => Shown<GenderSelectView>() != null));
		Shown<GenderSelectView>().OnMaleButton();

		Field<UIInput>(Shown<AvatarNameSelectView>(), "input").value = "   ";
		Shown<AvatarNameSelectView>().OnOKButtonClicked();

		Assert.NotNull(Shown<ConfirmDialog>(d => Label(d) == "AvatarNameSelectView.UserName.NoChange"));
		Play.Until(() => false, 0.3);
		Assert.Null(Shown<AvatarCreateConfirmView>());
	}

	// The new family's town starts the tutorial at its field; the step done, the next state is entered on the server
	[Fact]
	public void ATutorialStepDoneMovesTheTutorialToItsNextState()
	{
		ToAvatarCreate();
		CreateFamily("Hanako");
		Shown<BrotherView>().OnOkButton();
		Shown<AvatarCreateStartView>().OnOkButton();
		Assert.True(Play.Until(() => IngameController.Instance != null && IngameController.Instance.Loaded, 20));
		var tutorials = SingletonBehaviour<TutorialManager>.Instance;
		Assert.True(Play.Until(() => tutorials.CurrentTutorial != null && Shown<Indicator>() != null));
		Assert.Equal("Seed", tutorials.CurrentTutorial.topic);
		Assert.NotNull(tutorials.CurrentTutorial.target.GetObject().GetComponent<PlowFieldFacility>());

		// What the field's slot does once it is sown (PlowFieldSlot.OnUtilize).
		tutorials.CompleteOneStep();

		Assert.Equal(UserTutorialStatus.Seed2, SingletonBehaviour<GameController>.Instance.User.tutorialState);
		Assert.True(Play.Until(() => ReloadUser().tutorialState == UserTutorialStatus.Seed2, 5));
		Assert.True(Play.Until(() => Shown<Indicator>() != null));
	}

	// At Seed1 the tutorial has turned the other field objects' colliders off: a tap on the barn or on the second
	// field reaches nothing, and the first field's tap opens its worker picker
	[Fact]
	public void AtTheFirstSeedStepOnlyTheFirstFieldTakesATap()
	{
		ToAvatarCreate();
		CreateFamily("Hanako");
		Shown<BrotherView>().OnOkButton();
		Shown<AvatarCreateStartView>().OnOkButton();
		Assert.True(Play.Until(() => Shown<Indicator>() != null, 30));

		Command("tap InventoryFacility(Clone)");
		Command("tap PlowFieldFacility(Clone)#2");
		Assert.False(Play.Until(() => Shown<SupplementTutorialWindow>() != null || Shown<AvatarSelectWindow>() != null, 1));
		Command("tap PlowFieldFacility(Clone)", () => Shown<AvatarSelectWindow>() != null);
	}

	// At BuyBakery the shop sells the bakery alone: the feed mill is refused, and the bakery bought and placed
	// leads on to building it
	[Fact]
	public void TheShopAtTheBakeryStepSellsTheBakeryAlone()
	{
		ToAvatarCreate();
		CreateFamily("Hanako");
		Shown<BrotherView>().OnOkButton();
		GameServer.Server.Store.User["tutorialState"] = "BuyBakery";
		// The level the tutorial's harvests reach before this step.
		GameServer.Server.Store.User["status"]["level"] = 2;
		Shown<AvatarCreateStartView>().OnOkButton();
		Assert.True(Play.Until(() => Shown<Indicator>() != null, 30));
		Command("send IngameUIRoot OnShopButton", () => Shown<Shop>() != null);
		Command("send Shop(Clone) OnSelectCategory Manufacturer");
		Assert.Equal("Feed Mill", Field<MstShop>(Shown<Shop.MenuItem>(i => i.name == "0000"), "mst").Name);

		Command("tap Shop(Clone)/UIGrid/0000");
		Assert.False(Play.Until(() => Shown<TransferUI>() != null, 1));
		Command("tap Shop(Clone)/UIGrid/0001", () => Shown<TransferUI>() != null);
		Command("drag FacilityShopMockup(Clone) -> EventBoard(Clone)");
		Command("send Transfer(Clone) OnMoveEnd", () => SingletonBehaviour<TutorialManager>.Instance.CurrentTutorial.topic == "BuildBakery");
		Command("send Shop(Clone) Close", () => Shown<Indicator>() != null && Shown<Indicator>().target.GetComponent<ConstructionFacility>() != null);
	}

	// At the Marriage step the aunt takes the offer her detail at My House shows and marries out; at the Proposal
	// step the spouse picked in the window that opens is given the ring (the crystal ring locked in the tutorial), and
	// after the wedding the indicator points at the church. Its tap ends the tutorial, and signed in again the family
	// and the HUD are as the program left them
	[Fact]
	public void TheTutorialsMarriagesLeaveTheFamilyAsShownAfterSigningInAgain()
	{
		ToAvatarCreate();
		CreateFamily("Hanako");
		Shown<BrotherView>().OnOkButton();
		GameServer.Server.Store.User["tutorialState"] = "Marriage";
		Shown<AvatarCreateStartView>().OnOkButton();
		Assert.True(Play.Until(() => Shown<Indicator>() != null && Shown<Indicator>().target.GetComponent<MyHouseFacility>() != null, 30));

		Command("tap MyHouseFacility(Clone)", () => Shown<RetirableAvatarItem>() != null);
		Command("send AvatarListWindow(Clone)/UIGrid/item002 AvatarListItemsTap", () => Shown<AvatarDetailView>() != null);
		Command("send AvatarDetailView(Clone) OnOfferButton", () => Shown<OfferAvatarItem>() != null);
		Command("send offerAvatarItemPrefab(Clone) OnAcceptButton", () => Shown<ButlerConfirmDialog>() != null);
		Command("send ButlerConfirmDialog(Clone) OnOKButtonClicked", () => GameObject.Find("ProposeAcceptWindow(Clone)") != null);
		Command("send ProposeAcceptWindow(Clone) OnOKButtonClicked", () => GameObject.Find("CutinMarry(Clone)") != null);
		Command("send CutinMarry(Clone) OnCloseButtonClicked", () => Shown<BringFriendItem>() != null);
		Command("send BringFriendWindow(Clone)/MainPanel/BringFriendView(Clone)/UIGrid/0000Prefab(Clone) OnProposalButton");
		Command("send AvatarListProposeWindow(Clone) OnOKButtonClicked", () => Shown<SelectRingWindow>() != null);
		Assert.True(Play.Until(() => !Field<UIButton>(Shown<SelectRingWindow>(), "expensiveRingButton").isEnabled));
		Command("send SelectRingWindow(Clone) OnRingButton", () => GameObject.Find("CutinProposeSuccess(Clone)") != null);
		Command("send CutinProposeSuccess(Clone) OnCloseButtonClicked", () => GameObject.Find("CutinMarriage(Clone)") != null);
		Command("send CutinMarriage(Clone) OnCloseButtonClicked");
		Assert.True(Play.Until(() => Shown<Indicator>() != null && Shown<Indicator>().target.GetComponent<ChurchFacility>() != null, 20));
		Command("tap ChurchFacility(Clone)", () => Shown<ChurchWindow>() != null);
		Command("send ChurchWindow(Clone) OnCloseButtonClicked", () => IngameState() == "Normal");
		var hud = HudFigures();

		SignInAgain();

		Assert.Equal(new[] { "Anna", "Bruno", "Noah" }, SingletonBehaviour<AvatarManager>.Instance.Workers.Select(a => a.name).OrderBy(n => n));
		// The money apart: the day's login bonus, held back in the tutorial, is paid at this sign-in.
		Assert.Equal(hud.Skip(1), HudFigures().Skip(1));
	}

	// The last step: the church the indicator points at, tapped, ends the tutorial on the server, and the HUD's
	// receiver opens the church window
	[Fact]
	public void TappingTheChurchAtTheLastStepEndsTheTutorialAndOpensTheChurchWindow()
	{
		ToAvatarCreate();
		CreateFamily("Hanako");
		Shown<BrotherView>().OnOkButton();
		GameServer.Server.Store.User["tutorialState"] = "Church";
		Shown<AvatarCreateStartView>().OnOkButton();
		Assert.True(Play.Until(() => IngameController.Instance != null && IngameController.Instance.Loaded, 20));
		var tutorials = SingletonBehaviour<TutorialManager>.Instance;
		Assert.True(Play.Until(() => Shown<Indicator>() != null && Shown<Indicator>().target.GetComponent<ChurchFacility>() != null));

		Assert.True(FingerGestures.RaiseTap(Shown<Indicator>().target, Vector2.zero));

		Assert.True(Play.Until(() => Shown<ChurchWindow>() != null));
		Assert.False(tutorials.InTutorial);
		Assert.True(Play.Until(() => ReloadUser().tutorialState == UserTutorialStatus.Done, 5));
	}

	// A one-time help page before a task, recorded on the server; the second time the task runs at once
	[Fact]
	public void SupplementalTutorialIsShownOnceThenTheTaskRunsDirectly()
	{
		Assert.True(Play.Login("new", "Prologue"));
		var tutorials = SingletonBehaviour<TutorialManager>.Instance;
		int runs = 0;

		tutorials.InsertSupplementTutorialBeforeTask(SupplementalTutorialModel.Categories.OpenFriend, () => runs++);
		Assert.True(Play.Until(() => Shown<SupplementTutorialWindow>() != null && Field<GameObject>(Shown<SupplementTutorialWindow>(), "closeButton").activeSelf));
		Assert.Equal(0, runs);
		Shown<SupplementTutorialWindow>().OnCloseButtonClicked();
		Assert.True(Play.Until(() => runs == 1));

		Assert.True(Play.Until(() => ReloadUser().supplementalTutorials.Exists(m => m.category == SupplementalTutorialModel.Categories.OpenFriend), 3));
		tutorials.InsertSupplementTutorialBeforeTask(SupplementalTutorialModel.Categories.OpenFriend, () => runs++);
		Assert.Equal(2, runs);
		Assert.Null(Shown<SupplementTutorialWindow>());
	}

	// A request the server refuses shows the error window; closing it restarts the scene
	[Fact]
	public void ServerRefusalShowsTheErrorWindowAndClosingRestartsTheScene()
	{
		Assert.True(Play.Login("new", "Prologue"));
		var scene = SceneController.Current;

		Net.HTTP.Get("/api/no_such_path");

		Assert.True(Play.Until(() => Shown<ErrorWindow>() != null));
		Assert.Equal("ErrorWindow.ConnectionError300", Field<UILabel>(Shown<ErrorWindow>(), "errorLabel").text);
		Assert.True(SingletonBehaviour<GameController>.Instance.IsError);
		Shown<ErrorWindow>().OnOKButton();
		Assert.True(Play.Until(() => SceneController.Current != scene && SceneController.Current is PrologueController && SceneController.Current.Loaded));
		Assert.False(SingletonBehaviour<GameController>.Instance.IsError);
	}

	// An error in the client's own code is shown as a client error
	[Fact]
	public void ClientErrorShowsTheClientErrorWindow()
	{
		Assert.True(Play.Login("new", "Prologue"));

		Debug.LogError("something went wrong");

		Assert.True(Play.Until(() => Shown<ErrorWindow>() != null));
		Assert.Equal("ErrorWindow.ClientError", Field<UILabel>(Shown<ErrorWindow>(), "errorLabel").text);
		Assert.True(SingletonBehaviour<GameController>.Instance.IsError);
		Shown<ErrorWindow>().OnOKButton();
	}

	// Signing in on a device other than the one the player plays on asks to switch; OK takes the player over
	// (X-ACTION: swap-device) and returns to the title, where the next start signs in
	[Fact]
	public void SigningInOnAnotherDeviceAsksToSwitchAndOkTakesThePlayerOver()
	{
		Play.Veteran();
		var vendorId = typeof(Net.HTTP).GetField("vendorId", BindingFlags.NonPublic | BindingFlags.Static);
		string thisDevice = (string)vendorId.GetValue(null);
		vendorId.SetValue(null, "another-device");
		try
		{
			Application.LoadLevel("Title");
			Assert.True(Play.Until(() => SceneController.Current is TitleController && SceneController.Current.Loaded));
			GameObject.Find("TitleController").SendMessage("OnStartButtonClicked");
			Assert.True(Play.Until(() => Shown<ConfirmDialog>(d => Label(d).StartsWith("This player is now playing on another device")) != null));
			Assert.False(SingletonBehaviour<GameController>.Instance.IsReady);

			Shown<ConfirmDialog>().OnOKButtonClicked();
			Assert.True(Play.Until(() => (string)GameServer.Server.Store.Player["device"] == "another-device"));
			Assert.True(Play.Until(() => SceneController.Current is TitleController && SceneController.Current.Loaded && Shown<ConfirmDialog>() == null));
			GameObject.Find("TitleController").SendMessage("OnStartButtonClicked");
			Assert.True(Play.Until(() => SingletonBehaviour<GameController>.Instance.IsReady, 30));
		}
		finally
		{
			vendorId.SetValue(null, thisDevice);
		}
	}

	// The back key on the title asks before leaving; cancel stays, OK quits
	[Fact]
	public void BackKeyOnTheTitleAsksAndQuitsOnlyOnOk()
	{
		Play.Start("new");

		Play.Command("back", () => Shown<ConfirmDialog>(d => Label(d) == "Exit.Message") != null);
		Shown<ConfirmDialog>(d => Label(d) == "Exit.Message").OnCancelButtonClicked();
		Play.Until(() => false, 0.2);
		Assert.False(EngineLoop.QuitRequested);
		Play.Command("back", () => Shown<ConfirmDialog>(d => Label(d) == "Exit.Message") != null);
		Shown<ConfirmDialog>(d => Label(d) == "Exit.Message").OnOKButtonClicked();

		Assert.True(EngineLoop.QuitRequested);
	}

	//======================================================================
	// Helpers
	//======================================================================
	// A new player past the terms and the prologue, in the AvatarCreate scene.
	static void ToAvatarCreate()
	{
		Assert.True(Play.Login("new", "Prologue"));
		((PrologueController)SceneController.Current).PrologueFinish();
		Assert.True(Play.Until(() => Application.loadedLevelName == "AvatarCreate" && SceneController.Current.Loaded));
	}

	// A girl heads the family of the given name: gender, name, the first candidate, the created family.
	static void CreateFamily(string name)
	{
		Assert.True(Play.Until(() => Shown<GenderSelectView>() != null));
		Shown<GenderSelectView>().OnFemaleButton();
		Field<UIInput>(Shown<AvatarNameSelectView>(), "input").value = name;
		Shown<AvatarNameSelectView>().OnOKButtonClicked();
		Assert.True(Play.Until(() => Shown<AvatarCreateConfirmView>() != null && Field<AvatarModel[]>(Shown<AvatarCreateConfirmView>(), "headModels") != null));
		Shown<AvatarCreateConfirmView>().OnOkButton();
		Assert.True(Play.Until(() => Shown<BrotherView>() != null));
	}


	static string Label(ConfirmDialog dialog)
	{
		return dialog.DescriptionLabel.text;
	}

}
