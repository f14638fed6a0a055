using System.Linq;
using UniRx;
using Xunit;

// Childcare and education (jobs 64-66): the nursery, the tutor and the school.
public class ChildcareTests
{
	static GameController Game { get { return SingletonBehaviour<GameController>.Instance; } }

	static AvatarModel ReloadAvatar(int id)
	{
		AvatarModel avatar = null;
		AvatarModel.Show(id, a => avatar = a);
		Assert.True(Play.Until(() => avatar != null));
		return avatar;
	}

	static Tutor LoadTutor()
	{
		Tutor tutor = null;
		TutorModel.Index().Subscribe(t => tutor = t);
		Assert.True(Play.Until(() => tutor != null));
		return tutor;
	}

	static SchoolFacilityStudentModel[] LoadSchool()
	{
		SchoolFacilityStudentModel[] students = null;
		SchoolFacilityStudentModel.Index().Subscribe(s => students = s);
		Assert.True(Play.Until(() => students != null));
		return students;
	}

	// Job 64: a child left at the nursery is praised, fetched early, and its report raises its abilities
	[Fact]
	public void ChildFetchedEarlyFromTheNurseryBringsAReportThatRaisesItsAbilities()
	{
		Play.Veteran();
		var child = Game.Avatars.First(a => a.name == "Cody");
		int vitality = child.ability.vitality;
		int crystal = Game.User.status.crystal;

		var student = new NurseryFacilityStudentModel();
		bool playing = false;
		student.Play(child.id.Value, () => playing = true);
		Assert.True(Play.Until(() => playing));
		bool praised = false;
		student.Praise(() => praised = true);
		Assert.True(Play.Until(() => praised));
		Assert.Equal(1, student.praiseCount);
		bool back = false;
		student.ForceReturn(() => back = true);
		Assert.True(Play.Until(() => back));
		var report = LoadTutor().nurseryReports.Single(r => r.avatarId == child.id);
		bool received = false;
		report.Receive(() => received = true);
		Assert.True(Play.Until(() => received));

		Assert.Empty(LoadTutor().nurseryReports);
		Assert.Equal(vitality + report.vitality + report.bonusVitality, ReloadAvatar(child.id.Value).ability.vitality);
		Assert.True(Play.ReloadUser().status.crystal < crystal);
	}

	// Job 65: the first tutor is hired free and dismissed; the next one costs crystals
	[Fact]
	public void FirstTutorIsFreeAndTheNextCostsCrystals()
	{
		Play.Veteran();
		Assert.True(LoadTutor().freeFlg);
		var prices = Mst.Instance.mstConfig.tutorPrices;
		int crystal = Game.User.status.crystal;

		TutorModel tutor = null;
		TutorModel.Create(prices.lowerHour, MstTutorCategory.Vitality, t => tutor = t);
		Assert.True(Play.Until(() => tutor != null));
		var hired = LoadTutor();
		Assert.False(hired.freeFlg);
		Assert.Equal(MstTutorCategory.Vitality, hired.tutor.category);
		Assert.Equal(crystal, Play.ReloadUser().status.crystal);
		NurseryReportModel[] reports = null;
		hired.tutor.Leave(r => reports = r);
		Assert.True(Play.Until(() => reports != null));
		Assert.Null(LoadTutor().tutor);
		TutorModel second = null;
		TutorModel.Create(prices.lowerHour, MstTutorCategory.Charm, t => second = t);
		Assert.True(Play.Until(() => second != null));

		Assert.Equal(MstTutorCategory.Charm, LoadTutor().tutor.category);
		Assert.Equal(crystal - prices.lowerPrice, Play.ReloadUser().status.crystal);
	}

	// Job 66: an avatar attends a class for money and, graduated early, gains its skill points
	[Fact]
	public void AvatarGraduatedFromSchoolGainsTheCoursesSkillPoints()
	{
		Play.Veteran();
		var avatar = Game.Avatars.First(a => a.name == "Beth");
		var course = MstSkillCurriculum.FindByNextLevelCurriculum(Skill.Type.Cooking, 1);
		int cooking = avatar.skill.cookingPoint;
		int money = Game.User.status.money;

		SchoolFacilityStudentModel student = null;
		SchoolFacilityStudentModel.Attend(avatar, course, s => student = s);
		Assert.True(Play.Until(() => student != null));
		Assert.Contains(LoadSchool(), s => s.avatarId == avatar.id && s.mstSkillCurriculumId == course.id);
		Assert.Equal(money - course.requiredMoney, Play.ReloadUser().status.money);
		bool graduated = false;
		student.ForceGraduate(() => graduated = true);
		Assert.True(Play.Until(() => graduated));

		Assert.DoesNotContain(LoadSchool(), s => s.avatarId == avatar.id);
		Assert.Equal(cooking + course.gainedSkillPoint, ReloadAvatar(avatar.id.Value).skill.cookingPoint);
	}
}
