using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

// The engine stand-in keeps one game per process, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the program as the host does: the server stand-in on this machine, the scene list, and frames.
public static class Play
{
	static string dataRoot;

	// A fresh server for the given player ("new" or "veteran") and a fresh save folder, then the Title scene.
	public static void Start(string player)
	{
		Environment.SetEnvironmentVariable("GAME_SERVER_PLAYER", player);
		GameServer.Server.Stop();
		string url = GameServer.Server.Start(0);
		Net.HTTP.BaseUrl = url;
		Net.HTTP.AssetBaseUrl = url;
		if (dataRoot == null)
		{
			dataRoot = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
			EngineLoop.DataRoot = dataRoot;
			Scenes.Register();
		}
		// A visit a test left unfinished is not the next one's.
		IngameController.ResetVisit();
		Application.LoadLevel("Title");
		Until(() => SceneController.Current is TitleController && SceneController.Current.Loaded);
	}

	// Runs frames until done() holds; false when it still does not after the given seconds.
	public static bool Until(Func<bool> done, double seconds = 15)
	{
		DateTime end = DateTime.UtcNow.AddSeconds(seconds);
		while (DateTime.UtcNow < end)
		{
			EngineLoop.RunFrame();
			if (done())
			{
				return true;
			}
			Thread.Sleep(2);
		}
		return false;
	}

	// Signed in as the veteran, held on the Title scene: signed in, the Title scene moves on to the town and
	// cancels the requests in flight as it goes, so that move is held back while the models are called on their own.
	public static void Veteran()
	{
		Assert.True(SignIn("veteran"));
		SceneController.Current.StopAllCoroutines();
	}

	// The player as the server now has it.
	public static UserModel ReloadUser()
	{
		UserModel user = null;
		UserModel.Show(u => user = u);
		Assert.True(Until(() => user != null));
		return user;
	}

	// How many of an item the server says the player holds.
	public static int ItemAmount(int mstItemId)
	{
		ItemModel[] items = null;
		ItemModel.Index(models => items = models);
		Assert.True(Until(() => items != null));
		var item = items.FirstOrDefault(i => i.mstItemId == mstItemId);
		return item == null ? 0 : item.amount;
	}

	// Starts as the player and presses Start; true once GameController has signed in and loaded the data.
	public static bool SignIn(string player)
	{
		Start(player);
		GameObject.Find("TitleController").SendMessage("OnStartButtonClicked");
		return Until(() => SingletonBehaviour<GameController>.Instance.IsReady, 30);
	}

	// Starts as the player and presses Start, as the Title scene's button does, once what the test plants on the server
	// (if anything) is there: the server answers the client's requests on a thread of its own, so the test changes its
	// store before the client reads it, not while it runs. True once the next scene is loaded.
	public static bool Login(string player, string scene, Action plant = null)
	{
		Start(player);
		if (plant != null) plant();
		GameObject.Find("TitleController").SendMessage("OnStartButtonClicked");
		return Until(() => Application.loadedLevelName == scene && SceneController.Current != null && SceneController.Current.Loaded, 30);
	}

	// A command typed to the host (tap, drag, press, back, send ...) at a player's pace, a few frames after
	// what came before, then frames until done() holds.
	public static void Command(string line, Func<bool> done = null)
	{
		Until(() => false, 0.3);
		Assert.True(Program.Execute(line));
		Assert.True(Until(done ?? (() => true)));
	}

	// The last object of the kind on screen (that which accepts, if given).
	public static T Shown<T>(Func<T, bool> which = null) where T : UnityEngine.Object
	{
		return UnityEngine.Object.FindObjectsOfType<T>().LastOrDefault(t => which == null || which(t));
	}

	// A field of the program's own, as its window holds it.
	public static T Field<T>(object owner, string name)
	{
		for (var type = owner.GetType(); type != null; type = type.BaseType)
		{
			var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
			if (field != null)
			{
				return (T)field.GetValue(owner);
			}
		}
		throw new MissingFieldException(owner.GetType().Name, name);
	}

	// A one-time help page shown before a task is read to its end and closed.
	public static void CloseSupplementalTutorial()
	{
		Assert.True(Until(() => Shown<SupplementTutorialWindow>() != null && Field<GameObject>(Shown<SupplementTutorialWindow>(), "closeButton").activeSelf));
		Shown<SupplementTutorialWindow>().OnCloseButtonClicked();
	}

	// The veteran (or another player) at home, once the day's first news have been seen and closed (with what the test
	// plants on the server before signing in, if anything).
	public static void Home(string player = "veteran", Action plant = null)
	{
		Assert.True(Login(player, "Ingame", plant));
		Assert.True(Until(() => { CloseNews(null); return IngameState() == "Normal"; }, 30));
	}

	// Closes the news window on top, as the player would, unless it is the one waited for.
	public static void CloseNews(Type waitedFor = null)
	{
		var passing = Shown<ConfirmDialog>(d => d.DescriptionLabel.text == "BringFriendWindow.CheckCloseDialog.Message");
		if (passing != null)
		{
			passing.OnOKButtonClicked();
			return;
		}
		foreach (var news in new[] { typeof(AnnouncementWindow), typeof(LoginBonusResultWindow), typeof(LoginBonusWindow), typeof(BringFriendWindow), typeof(ButlerBringFriendWindow) })
		{
			if (news == waitedFor) return;
			var window = (WindowUI)UnityEngine.Object.FindObjectsOfType(news).LastOrDefault();
			// The login bonus window waits for its result to be closed first; it holds the screen lock till then.
			if (window != null && !window.IsAnimating && !(window is LoginBonusWindow && Field<ScreenLock>(SingletonBehaviour<UIManager>.Instance, "screenLock") != null))
			{
				window.OnCloseButtonClicked();
				return;
			}
		}
	}

	// Signs in again as a player does: Settings' family tree, and back to the town, which signs in anew coming home.
	public static void SignInAgain()
	{
		Command("send IngameUIRoot OnSettingButtonClicked", () => GameObject.Find("SettingView(Clone)") != null);
		Command("send SettingView(Clone) OnFamilyTreeButtonClicked", () => SceneController.Current is FamilyTreeController && SceneController.Current.Loaded);
		Command("back", () => SceneController.Current is IngameController && SceneController.Current.Loaded);
		Assert.True(Until(() => { CloseNews(null); return IngameState() == "Normal"; }, 30));
	}

	// The text of a HUD label (IngameUIRoot's moneyLabel, diamondLabel, levelLabel, ...).
	public static string Hud(string label)
	{
		return Field<UILabel>(IngameController.Instance.IngameUIRoot, label).text;
	}

	// The HUD's money, crystals, workers, level, exp and rank points, once its icons have landed and its counters have run
	// up to what the player holds.
	public static string[] HudFigures()
	{
		var user = Field<UserModel>(IngameController.Instance.IngameUIRoot, "cachedUser");
		var held = SingletonBehaviour<GameController>.Instance.User;
		Assert.True(Until(() => user.Money == held.Money && user.Crystal == held.Crystal && user.ExpPoint == held.ExpPoint && user.RankPoint == held.RankPoint
			&& Hud("moneyLabel") == user.Money.ToString() && Hud("diamondLabel") == user.Crystal.ToString()
			&& Hud("expPointLabel") == user.IncrementalDifferenceExp().ToString() && Hud("rankPointLabel") == user.IncrementalDifferenceRankPoint().ToString()));
		return new[] { "moneyLabel", "diamondLabel", "avatarLabel", "levelLabel", "expPointLabel", "rankPointLabel" }.Select(Hud).ToArray();
	}

	// Signs in again (the family tree and back); the HUD's figures read as they did before.
	public static void SignInAgainKeepsTheHud()
	{
		var hud = HudFigures();
		SignInAgain();
		Assert.Equal(hud, HudFigures());
	}

	public static string IngameState()
	{
		object state = Field<object>(IngameController.Instance, "state");
		return state.GetType().GetProperty("Current").GetValue(state).ToString();
	}

	// Signs in as the veteran and lets the start settle: the Title scene goes on to the Ingame scene, whose
	// requests (and an error, if its loading fails) should not overlap the test's.
	public static GameController VeteranInTown()
	{
		Assert.True(SignIn("veteran"));
		var game = SingletonBehaviour<GameController>.Instance;
		Until(() => game.IsError || (SceneController.Current is IngameController && SceneController.Current.Loaded), 30);
		return game;
	}

	// A member's detail, as My House's list opens it (after the help pages its tap shows).
	public static AvatarDetailView Detail(string name)
	{
		Home();
		UnityEngine.Object.FindObjectOfType<MyHouseFacility>().OnTap(true);
		Assert.True(Play.Until(() => {
			var help = Shown<SupplementTutorialWindow>();
			if (help != null && Field<GameObject>(help, "closeButton").activeSelf) help.OnCloseButtonClicked();
			return Shown<RetirableAvatarItem>() != null;
		}));
		Shown<RetirableAvatarItem>(i => i.GetComponentsInChildren<UILabel>().Any(l => l.text == name)).AvatarListItemsTap();
		Assert.True(Play.Until(() => Shown<AvatarDetailView>() != null));
		return Shown<AvatarDetailView>();
	}

	public static void Await(Action<Action> start)
	{
		bool done = false;
		start(() => done = true);
		Assert.True(Until(() => done));
	}

	public static T Await<T>(Action<Action<T>> start)
	{
		T result = default(T);
		bool done = false;
		start(value => { result = value; done = true; });
		Assert.True(Until(() => done));
		return result;
	}

	public static AvatarModel[] Avatars()
	{
		return Await<AvatarModel[]>(done => AvatarModel.Index(done));
	}

	public static AvatarModel Reloaded(int id)
	{
		return Avatars().First(a => a.id == id);
	}
}
