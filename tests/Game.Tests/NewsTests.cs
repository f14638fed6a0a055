using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static Play;

// Announcements, the event board, the login bonus and its history, level-up cut-ins.
public class NewsTests
{
	const string CheckedAnnouncementDateKey = "Zaldetia/tugume/Checked Announcement Date";

	// The day's first login at home shows the server's announcements
	[Fact]
	public void FirstLoginOfTheDayShowsTheAnnouncements()
	{
		PlayerPrefs.DeleteKey(CheckedAnnouncementDateKey);

		Assert.True(Play.Login("veteran", "Ingame"));

		Assert.True(Play.Until(() => Shown<AnnouncementItem>() != null));
		var messages = UnityEngine.Object.FindObjectsOfType<AnnouncementItem>().Select(i => Field<AnnouncementModel>(i, "model").message).ToList();
		Assert.Equal(2, messages.Count);
		Assert.Contains("Welcome to the town! Plant wheat in your fields to get started.", messages);
	}

	// Within the same six hours, with nothing new, the announcements are not shown again
	[Fact]
	public void AnnouncementsAreNotShownAgainWithinSixHours()
	{
		PlayerPrefs.DeleteKey(CheckedAnnouncementDateKey);
		Home();

		Assert.True(Play.Login("veteran", "Ingame"));

		Assert.False(Play.Until(() => Shown<AnnouncementWindow>() != null, 2));
	}

	// The event board (tapped on the field) lists only the announcements of events
	[Fact]
	public void EventBoardListsOnlyEventAnnouncements()
	{
		Home();

		UnityEngine.Object.FindObjectOfType<EventBoard>().OnTap(true);

		Assert.True(Play.Until(() => Shown<AnnouncementItem>() != null));
		var shown = UnityEngine.Object.FindObjectsOfType<AnnouncementItem>().Select(i => Field<AnnouncementModel>(i, "model")).ToList();
		Assert.Single(shown);
		Assert.True(shown[0].eventFlg);
	}

	// The first login of the day receives the day's bonus; closing its result grants it
	[Fact]
	public void LoginBonusIsReceivedAndGrantedOnClosingTheResult()
	{
		Assert.True(Play.Login("veteran", "Ingame"));
		int money = SingletonBehaviour<GameController>.Instance.User.Money;

		Assert.True(Play.Until(() => { CloseNews(typeof(LoginBonusResultWindow)); return Shown<LoginBonusResultWindow>() != null; }, 20));
		Shown<LoginBonusResultWindow>().OnCloseButtonClicked();

		Assert.True(Play.Until(() => SingletonBehaviour<GameController>.Instance.User.Money == money + 100));
		Assert.Equal(money + 100, ReloadUser().status.money);
		// The coin flies to the HUD, which then counts up to the new money.
		Assert.True(Play.Until(() => Hud("moneyLabel") == (money + 100).ToString(), 5));
	}

	// The history shows the received day without receiving again
	[Fact]
	public void LoginBonusHistoryShowsTheReceivedDay()
	{
		Home();
		int money = SingletonBehaviour<GameController>.Instance.User.Money;
		SingletonBehaviour<UIManager>.Instance.PresentUI<SettingWindow>("SettingWindow");
		Assert.True(Play.Until(() => Shown<SettingView>() != null));

		Shown<SettingView>().OnLoginBonusButtonClicked();

		Assert.True(Play.Until(() => Shown<LoginBonusView>() != null));
		Assert.Equal(1, Field<LoginBonusModel.Reward>(Shown<LoginBonusView>(), "reward").currentDay);
		Play.Until(() => false, 3);
		Assert.Null(Shown<LoginBonusResultWindow>());
		Assert.Equal(money, ReloadUser().status.money);
	}

	// Enough experience for a new level plays the level-up cut-in
	[Fact]
	public void LevelUpPlaysTheLevelUpCutIn()
	{
		Home();
		var user = SingletonBehaviour<GameController>.Instance.User;
		int level = user.Level;

		IngameController.Instance.IncreaseExp(MstLevel.GetLevelUpSumExpPoint(level + 1) - user.ExpPoint, Vector3.zero);

		Assert.True(Play.Until(() => Shown<CutinLevelUpWindow>() != null));
		Assert.Equal(level.ToString(), Field<UILabel>(Shown<CutinLevelUpWindow>(), "oldLevelLabel").text);
		Assert.Equal((level + 1).ToString(), Field<UILabel>(Shown<CutinLevelUpWindow>(), "newLevelLabel").text);
		Assert.True(Play.Until(() => Hud("levelLabel") == (level + 1).ToString(), 5));
	}

	// Coming home after time away visiting plays the pooled points' pop-ups; the server credits them
	[Fact]
	public void ComingHomeAfterTimeAwayPlaysThePooledPoints()
	{
		Home();
		var before = ReloadUser().status;
		SocialTests.VisitHanna();
		GameServer.Server.Store.Player["awaySince"] = GameServer.Store.Format(DateTimeOffset.Now.AddMinutes(-3));

		SocialTests.BackHome();

		Assert.True(Play.Until(() => UnityEngine.Object.FindObjectsOfType<PopIcon>().Length == 2));
		var after = ReloadUser().status;
		Assert.Equal(before.expPoint + 6, after.expPoint);
		Assert.Equal(before.rankPoint + 3, after.rankPoint);
	}

	//======================================================================
	// Helpers
	//======================================================================

}
