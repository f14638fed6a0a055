/*
 * Each test drives the game's childcare features the way a player would, from Play.Home. It taps a
 * facility or character, presses buttons on the windows that open, and waits with Play.Until for
 * the game to catch up, asserting that every wait succeeds. The small loaders fetch fresh state
 * each time they are called. ReloadAvatar, LoadTutor and LoadSchool subscribe to a callback or
 * observable and poll until a value arrives; LoadNursery hands that wait to Play.Await. Money and
 * crystal balances are read before an action and compared with a freshly reloaded user afterwards.
 * Each window must already be shown before its handler is called, so every tap is followed by a
 * wait.
 */
using System;
using System.Linq;
using UniRx;
using UnityEngine;
using Xunit;

// Childcare and education: the nursery, the tutor and the school.
public class ChildcareTests
{
	/// <summary>
	/// Resolved from the GameController singleton on each use; it serves only to look up Arthur's
	/// avatar id.
	/// </summary>
	static GameController Game { get { return SingletonBehaviour<GameController>.Instance; } }

	/// <summary>
	/// Show delivers the avatar through a callback, so avatar stays null until it arrives. A wait
	/// that runs out fails the test rather than returning null.
	/// </summary>
	static AvatarModel ReloadAvatar(int id)
	{
		AvatarModel avatar = null;
		AvatarModel.Show(id, a => avatar = a);
		Assert.True(Play.Until(() => avatar != null));
		return avatar;
	}

	/// <summary>
	/// The wrapper arrives non-null even when no tutor is hired; its tutor field is what is null
	/// then, as the maid test checks after sending the tutor home.
	/// </summary>
	static Tutor LoadTutor()
	{
		Tutor tutor = null;
		TutorModel.Index().Subscribe(t => tutor = t);
		Assert.True(Play.Until(() => tutor != null));
		return tutor;
	}

	static NurseryFacilityStudentModel[] LoadNursery()
	{
		return Play.Await<NurseryFacilityStudentModel[]>(done => NurseryFacilityStudentModel.Index().Subscribe(done));
	}

	static SchoolFacilityStudentModel[] LoadSchool()
	{
		SchoolFacilityStudentModel[] students = null;
		SchoolFacilityStudentModel.Index().Subscribe(s => students = s);
		Assert.True(Play.Until(() => students != null));
		return students;
	}

	// Children left at the nursery (tapped, then picked) play there; one is praised with the hand and fetched
	// early for crystals; with two children in it again the nursery is full and its tap opens no picker
	[Fact]
	public void ChildLeftAtTheNurseryIsPraisedAndFetchedAndTheNurseryFills()
	{
		Play.Home();
		int crystal = Play.ReloadUser().status.crystal;
		var nursery = UnityEngine.Object.FindObjectOfType<NurseryFacility>();
		nursery.OnTap(true);
		Play.CloseSupplementalTutorial();
		Assert.True(Play.Until(() => Play.Shown<AvatarSelectItem>(i => i.avatar != null && i.avatar.name == "Cody") != null));
		Play.Shown<AvatarSelectItem>(i => i.avatar.name == "Cody").OnTap();
		Play.Shown<AvatarSelectWindow>().OnDecideButton();
		Assert.True(Play.Until(() => Play.Shown<NurseryChild>(c => c.Model != null && c.GetComponent<AvatarControl>().IsNurseryPlaying()) != null, 90));
		// This child is captured once and reused by the tapChild closure and by the pickup check.
		var child = Play.Shown<NurseryChild>(c => c.Model != null);

		// A child at play now and then walks off; it takes a tap while it plays.
		Func<HandDialog> tapChild = () =>
		{
			// The conditions are rechecked on each call because the second call comes after the
			// first hand dialog is closed and the child may have walked off.
			Assert.True(Play.Until(() => Play.IngameState() == "Normal" && child.GetComponent<AvatarControl>().IsNurseryPlaying(), 60));
			FingerGestures.RaiseTap(child.gameObject, Vector2.zero);
			Assert.True(Play.Until(() => Play.Shown<HandDialog>() != null));
			return Play.Shown<HandDialog>();
		};
		var hand = tapChild();
		// Selecting the child's own object is the praise action; it is proven by praiseCount
		// reaching exactly 1.
		hand.OnSelect(child.gameObject);
		Assert.True(Play.Until(() => child.Model.praiseCount == 1));
		// The first dialog is closed so that the next tap finds a new HandDialog.
		hand.Close(false);
		hand = tapChild();
		// The RemainingTime is picked by being a child of this hand dialog, so a timer shown
		// elsewhere is not pressed by mistake.
		Play.Shown<RemainingTime>(r => r.transform.IsChildOf(hand.transform)).OnShortenButton();
		// OK is pressed only once the crystal window has stopped animating.
		Assert.True(Play.Until(() => !Play.Shown<UseDiamondWindow>().IsAnimating));
		Play.Shown<UseDiamondWindow>().OnOKButtonClicked();
		// The early pickup is proven by the child's record leaving the nursery list. The crystal
		// check only says the balance fell, not by how much.
		Assert.True(Play.Until(() => !LoadNursery().Any(n => n.avatarId == child.Model.avatarId)));
		Assert.True(Play.ReloadUser().status.crystal < crystal);

		Assert.True(Play.Until(() => Play.IngameState() == "Normal" && !nursery.IsFull));
		nursery.OnTap(true);
		Assert.True(Play.Until(() => Play.Shown<AvatarSelectItem>(i => i.avatar != null && i.avatar.name == "Cody") != null));
		Play.Shown<AvatarSelectItem>(i => i.avatar.name == "Cody").OnTap();
		Play.Shown<AvatarSelectWindow>().OnDecideButton();
		Assert.True(Play.Until(() => Play.Shown<AvatarSelectWindow>() == null && nursery.IsFull));
		nursery.OnTap(true);
		// A full nursery opens no picker at all, so no selection window is found.
		Assert.Null(Play.Shown<AvatarSelectWindow>());
	}

	// At rank 13 the maid stands at the nursery; tapped, she hires the first tutor free; the tutor, sent home
	// from the nursery, walks out, and the next one costs crystals
	[Fact]
	public void MaidHiresTheFirstTutorFreeAndTheNextForCrystals()
	{
		// The "noble" home is the setup where the maid is present.
		Play.Home("noble");
		int crystal = Play.ReloadUser().status.crystal;
		var maid = UnityEngine.Object.FindObjectsOfType<AvatarControl>().First(a => a.name == "Maid");

		Hire(maid, "Vitality");
		// The free hire is answered with a ConfirmDialog, while the paid hire later is answered
		// with a UseDiamondWindow.
		Play.Shown<ConfirmDialog>().OnOKButtonClicked();
		AvatarControl teacher = null;
		// Assigning teacher inside the condition keeps the found AvatarControl; FirstOrDefault
		// gives null until the teacher appears.
		Assert.True(Play.Until(() => (teacher = UnityEngine.Object.FindObjectsOfType<AvatarControl>().FirstOrDefault(a => a.name == "PhysicalTeacher")) != null));
		Assert.Equal(MstTutorCategory.Vitality, LoadTutor().tutor.category);
		Assert.False(LoadTutor().freeFlg);
		Assert.Equal(crystal, Play.ReloadUser().status.crystal);

		// Sent home once she stands in the nursery, she walks out over its tiles.
		Assert.True(Play.Until(() => teacher.MoveState.IsArrivedTarget
			&& SingletonBehaviour<IngameTerritory>.Instance.GetAttribute(TerritorySettings.transformToGridPoint(teacher.Position)).Facility is NurseryFacility, 90));
		// Tapped while a tutor is hired, the maid opens the return window instead of the tutor
		// list.
		maid.OnTap(true);
		Assert.True(Play.Until(() => Play.Shown<TutorReturnWindow>() != null));
		Play.Shown<TutorReturnWindow>().OnReturnClicked();
		Play.Shown<ConfirmDialog>().OnOKButtonClicked();
		// This relies on UnityEngine.Object's == treating a destroyed object as null.
		Assert.True(Play.Until(() => teacher == null, 90));
		Assert.Null(LoadTutor().tutor);

		Hire(maid, "Charm");
		Play.Shown<UseDiamondWindow>().OnOKButtonClicked();
		Assert.True(Play.Until(() => UnityEngine.Object.FindObjectsOfType<AvatarControl>().Any(a => a.name == "CharmTeacher")));
		Assert.Equal(MstTutorCategory.Charm, LoadTutor().tutor.category);
		// The second hire costs exactly lowerPrice, the price tied to the short period Hire always
		// chooses.
		Assert.Equal(crystal - Mst.Instance.mstConfig.tutorPrices.lowerPrice, Play.ReloadUser().status.crystal);
	}

	/// <summary>
	/// Opens the maid's tutor list, asks the item whose name ends with the category, and picks the
	/// short period. The caller must then answer whichever confirm or crystal window follows.
	/// </summary>
	static void Hire(AvatarControl maid, string category)
	{
		maid.OnTap(true);
		Assert.True(Play.Until(() => Play.Shown<TutorSelectItem>() != null));
		UnityEngine.Object.FindObjectsOfType<TutorSelectItem>().First(i => i.name.EndsWith(category)).OnAskButton();
		Assert.True(Play.Until(() => Play.Shown<TutorSetPeriodView>() != null));
		Play.Shown<TutorSetPeriodView>().OnShortHourClicked();
	}

	// An avatar picked at the school attends the cooking class for money and, graduated early for crystals,
	// gains the skill points the select view foresees
	[Fact]
	public void AvatarGraduatedFromSchoolGainsTheCoursesSkillPoints()
	{
		Play.Home();
		// The reloaded avatar's cooking level and points are the baseline for the later
		// skill-point check.
		var avatar = Play.Reloaded(Game.Avatars.First(a => a.name == "Arthur").id.Value);
		var course = MstSkillCurriculum.FindByNextLevelCurriculum(Skill.Type.Cooking, avatar.skill.CookingLevel);
		var user = Play.ReloadUser();
		var school = UnityEngine.Object.FindObjectOfType<SchoolFacility>();
		// Used twice: the first call enrolls Arthur, and the second, while he attends, shows the
		// remaining-time view instead.
		Action pickArthur = () =>
		{
			school.OnTap(true);
			// The item's avatar is read through Play.Field, so items are matched by their avatar's
			// name.
			Assert.True(Play.Until(() => Play.Shown<SchoolAvatarItem>(i => Play.Field<AvatarModel>(i, "avatar").name == "Arthur") != null));
			Play.Shown<SchoolAvatarItem>(i => Play.Field<AvatarModel>(i, "avatar").name == "Arthur").AvatarListItemsTap();
			Assert.True(Play.Until(() => Play.Shown<SchoolSelectView>() != null));
		};

		pickArthur();
		Play.Shown<SchoolSelectView>().OnCookingButton();
		Play.Shown<SchoolSelectView>().OnGoSchool();
		Assert.True(Play.Until(() => Play.Shown<SchoolWindow>() == null));
		Assert.Contains(LoadSchool(), s => s.avatarId == avatar.id && s.mstSkillCurriculumId == course.id);
		// The money falls by exactly the course's requiredMoney.
		Assert.Equal(user.status.money - course.requiredMoney, Play.ReloadUser().status.money);
		pickArthur();
		Assert.True(Play.Until(() => Play.Shown<RemainingTime>() != null));
		Play.Shown<RemainingTime>().OnShortenButton();
		Play.Shown<UseDiamondWindow>().OnOKButtonClicked();

		// Graduation removes the enrollment, so the list empties.
		Assert.True(Play.Until(() => LoadSchool().Length == 0));
		Assert.True(Play.ReloadUser().status.crystal < user.status.crystal);
		// The expected gain scales the course's points by the avatar's intelligence, as the select
		// view computes it.
		int gained = Skill.GainedSkillPoint(course.gainedSkillPoint, avatar.ability.intelligence);
		Assert.Equal(avatar.skill.cookingPoint + gained, ReloadAvatar(avatar.id.Value).skill.cookingPoint);
	}

	// A course dearer than the player's money is offered for crystals instead; declined, nothing is spent
	[Fact]
	public void SchoolCourseBeyondTheMoneyIsOfferedForCrystals()
	{
		Play.Home();
		var user = Play.ReloadUser();
		// This is a precondition on the home's data: the first mining course must cost more than
		// the player has.
		Assert.True(MstSkillCurriculum.FindByNextLevelCurriculum(Skill.Type.Mining, 1).requiredMoney > user.status.money);
		UnityEngine.Object.FindObjectOfType<SchoolFacility>().OnTap(true);
		Assert.True(Play.Until(() => Play.Shown<SchoolAvatarItem>() != null));
		Play.Shown<SchoolAvatarItem>().AvatarListItemsTap();
		Assert.True(Play.Until(() => Play.Shown<SchoolSelectView>() != null));
		Play.Shown<SchoolSelectView>().OnMiningButton();
		Play.Shown<SchoolSelectView>().OnGoSchool();

		Assert.True(Play.Until(() => Play.Shown<UseDiamondWindow>() != null));
		// Cancelling leaves no enrollment and both balances untouched.
		Play.Shown<UseDiamondWindow>().OnCancelButtonClicked();
		Assert.Empty(LoadSchool());
		Assert.Equal(user.status.money, Play.ReloadUser().status.money);
		Assert.Equal(user.status.crystal, Play.ReloadUser().status.crystal);
	}
}
