/*
 * Tracks avatars sent to school as student records and turns each record into a linked avatar
 * carrying a Student component. A home tap checks rank and available workers, then opens a school
 * window whose go-school and force-graduate callbacks route back here. Going to school deducts
 * money, or offers a crystal dialog when money is short; a successful attend records the student,
 * links the avatar and attaches Student. Restore relinks only records whose return time is still
 * ahead, and Student callbacks end the stay by leaving or unlinking the avatar. InsideNoticeArea
 * tests a world point against a local rectangle that is mirrored for back-facing placement.
 */
using System.Collections.Generic;
using UnityEngine;

public class SchoolFacility : FacilityBase
{
	[SerializeField]
	Vector2Path gotoLocalPath = new Vector2Path();
	[SerializeField]
	Vector2Path returnLocalPath = new Vector2Path();
	[SerializeField]
	Vector2 noticeLocalAreaBase;
	[SerializeField]
	Vector2 noticeLocalAreaSize;

	/// <summary>
	/// One record per avatar at school, set by Initialize and attends, trimmed by UnlinkAvatar and
	/// Remove.
	/// </summary>
	List<SchoolFacilityStudentModel> studentModels = new List<SchoolFacilityStudentModel>();
	/// <summary>
	/// Kept so later taps reuse the same window instead of presenting another.
	/// </summary>
	SchoolWindow schoolWindow;

	public Vector2Path GotoLocalPath { get { return gotoLocalPath; } }
	public Vector2Path ReturnLocalPath { get { return returnLocalPath; } }
	/// <summary>
	/// Back-facing placement negates x, so a base of (2, 1) becomes (-2, 1).
	/// </summary>
	Vector2 NoticeLocalAreaBase
	{
		get
		{
			var ret = noticeLocalAreaBase;
			if (Direction == FacilityModel.Direction.Back)
			{
				ret.x = -ret.x;
			}

			return ret;
		}
	}

	/// <summary>
	/// Back-facing placement swaps the axes, so a size of (3, 2) becomes (2, 3).
	/// </summary>
	Vector2 NoticeLocalAreaSize
	{
		get
		{
			var ret = noticeLocalAreaSize;
			if (Direction == FacilityModel.Direction.Back)
			{
				float value = ret.x;
				ret.x = ret.y;
				ret.y = value;
			}

			return ret;
		}
	}

	/// <summary>
	/// Replaces any earlier records with a new list copied from the array; Restore only sees
	/// records set here or added by later attends.
	/// </summary>
	public void Initialize(SchoolFacilityStudentModel[] schools)
	{
		this.studentModels = new List<SchoolFacilityStudentModel>(schools);
	}

	/// <summary>
	/// Without a facility model nothing is restored; records whose return time has passed are
	/// skipped but stay in the list.
	/// </summary>
	public override void Restore()
	{
		if (Model == null)
		{
			return;
		}

		foreach (var model in studentModels)
		{
			if (!IsStudy(model))
			{
				continue;
			}

			var avatarModel = SingletonBehaviour<AvatarManager>.Instance.FindModelByID(model.avatarId);
			var control = LinkAvatar(avatarModel, true);
			this.ApplyStudent(control, model);
		}
	}

	/// <summary>
	/// Always the final GotoLocalPath point in world space; an empty path would give index -1.
	/// </summary>
	public override Vector2 GetRestoreAvatarPosition(AvatarControl avatar)
	{
		var pos = GotoLocalPath;
		int last = pos.path.Length - 1;
		var gpos = transform.TransformPoint(pos.path[last]);
		return gpos;
	}

	/// <summary>
	/// Returns null only for a null model; otherwise the control is added to avatars once, gets
	/// this facility and the go-school animation.
	/// </summary>
	public override AvatarControl LinkAvatar(AvatarModel avatarModel, bool restore, float delaySeconds = 0f)
	{
		if (avatarModel == null)
		{
			return null;
		}

		var control = GenerateAvatarControl(avatarModel, restore, delaySeconds);

		if (!this.avatars.Contains(control))
		{
			this.avatars.Add(control);
		}

		// Only an AmusementDecoFacility owner is asked to unlink first; any other previous
		// facility is simply overwritten.
		if (control.Facility is AmusementDecoFacility)
		{
			control.Facility.UnlinkAvatar(control);
		}
			
		control.Facility = this;

		control.OverrideAnimation(SingletonBehaviour<AvatarManager>.Instance.FindAvatarAnimation("GoSchool"));
		avatarModel.AssignFacility();

		IngameController.Instance.IngameUIRoot.UpdateAvatarLabel();
		return control;
	}

	/// <summary>
	/// The Student component is destroyed even for an avatar not linked here; the remaining
	/// bookkeeping runs only for linked avatars.
	/// </summary>
	public override void UnlinkAvatar(AvatarControl avatar, float delaySeconds = 0)
	{
		var student = avatar.GetComponent<Student>();
		if (student != null)
		{
			Destroy(student);
		}

		if (!this.avatars.Contains(avatar))
		{
			return;
		}

		avatar.ModelData.UnassignFacility();
		avatar.Facility = null;

		this.avatars.Remove(avatar);
		// Removes every record for this avatar, so duplicates cannot outlive the unlink.
		this.studentModels.RemoveAll(m => m.avatarId == avatar.Id);

		IngameController.Instance.IngameUIRoot.UpdateAvatarLabel();
	}

	public override void OnTap(bool isHome)
	{
		base.OnTap(isHome);

		if (!isHome)
		{
			return;
		}

		if (!Model.IsRequiredRankLevelMet(IngameController.Instance.User))
		{
			SingletonBehaviour<FieldMessageNoticer>.Instance.NoticeMessage(Model.LockedMessage, GetCenterPoint());
			return;
		}
		
		// Proceeds if any worker is already studying here, or is both schoolable and available.
		if (!SingletonBehaviour<AvatarManager>.Instance.Workers.Exists(m => this.avatars.Exists(c => c.Id == m.id) || (m.Schoolable && m.IsAvailable)))
		{
			SingletonBehaviour<FieldMessageNoticer>.Instance.NoticeMessage(Localization.Get("DoseNotHaveAnyWorkableAvatar"), GetCenterPoint());
			return;
		}

		// The window is created once, then reinitialized and rewired on every tap.
		if (schoolWindow == null)
		{
			schoolWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<SchoolWindow>("SchoolWindow");
		}

		schoolWindow.View.Initialize(this);
		schoolWindow.View.onGoSchool = OnGoSchool;
		schoolWindow.View.onForceGraduate = OnForceGraduate;
	}

	void ApplyStudent(AvatarControl control, SchoolFacilityStudentModel model)
	{
		if (control == null)
		{
			return;
		}

		var student = control.gameObject.AddComponent<Student>();
		student.Initialize(control, model);
		student.onReturnHome = OnReturnHome;
		student.onNotice = OnNotice;
	}

	void OnReturnHome(AvatarControl avatar)
	{
		this.LeaveAvatar(avatar, 0);
		avatar.ResetAnimator();

		// Closes the school window only when its top view is selecting the avatar that just came
		// home.
		if (schoolWindow != null && schoolWindow.localNavigation != null && schoolWindow.localNavigation.TopUI is SchoolSelectView)
        {
			var svi = schoolWindow.localNavigation.TopUI as SchoolSelectView;
			if (svi.Avatar.id == avatar.Id && svi.Avatar.id != null)
            {
				schoolWindow.Close();
			}
		}
	}

	void OnNotice(AvatarControl avatar)
	{
		UnlinkAvatar(avatar);
	}

	/// <summary>
	/// Studying means returnAt parses to a time later than now; a return time equal to now counts
	/// as finished.
	/// </summary>
	public bool IsStudy(SchoolFacilityStudentModel model)
	{
		return GameTime.Compare(GameTime.Parse(model.returnAt), GameTime.Now) > 0;
	}

	/// <summary>
	/// Finds the curriculum for the next level of the chosen skill. When money covers requiredMoney
	/// it is deducted before the attend request; otherwise a diamond window offers requiredCrystal,
	/// and its disappearance unlocks the select button.
	/// </summary>
	void OnGoSchool(SchoolWindow window, AvatarModel avatar, Skill.Type skillType)
	{
		int level = avatar.skill.GetSkillLevelInType(skillType);
		var mst = MstSkillCurriculum.FindByNextLevelCurriculum(skillType, level);

		var cUser = SingletonBehaviour<GameController>.Instance.User;
		if (mst.requiredMoney <= cUser.Money)
		{
			cUser.Money -= mst.requiredMoney;
			SingletonBehaviour<IconLauncher>.Instance.CreateFallMoneyIcon(Vector3.zero, mst.requiredMoney);
		
			GoSchool(avatar, mst, () => window.Close());
		}
		else
		{
			int requireDiamond = mst.requiredCrystal;
			var useDiamondWindow = UseDiamondWindow.Generate(Localization.Get("School.UseDiamondWindow.Message"),
															 requireDiamond,
															 Localization.Get("School.UseDiamondWindow.OK"),
															 Localization.Get("School.UseDiamondWindow.Cancel"),
															 Localization.Get("School.UseDiamondWindow.NoticeMessage"));
			useDiamondWindow.OnDisappeared = () => this.schoolWindow.ListView.SelectView.UnlockButton();
			useDiamondWindow.onUseCrystal = (applyMethod) =>
			{
				this.GoSchoolWithCrystal(avatar, mst, () =>
				{
					// The crystal apply call and the window close run only after the crystal
					// attend reports success.
					applyMethod?.Invoke(requireDiamond, Vector3.zero);
					window.Close();
				});
			};
		}
	}

	void GoSchool(AvatarModel avatar, MstSkillCurriculum mst, System.Action onSuccess)
	{
		// The achievement is counted before the attend request, whatever its outcome.
		IngameController.Instance.Achieve(MstAchievement.Category.AttendSchool, 1);

		// On success the record is stored, the avatar linked as a non-restore link and Student
		// attached, then onSuccess runs.
		SchoolFacilityStudentModel.Attend(avatar, mst, model =>
		{
			this.studentModels.Add(model);

			var control = this.LinkAvatar(avatar, false);
			this.ApplyStudent(control, model);

			onSuccess?.Invoke();
		});
	}

	void GoSchoolWithCrystal(AvatarModel avatar, MstSkillCurriculum mst, System.Action onSuccess)
	{
		IngameController.Instance.Achieve(MstAchievement.Category.AttendSchool, 1);

		SchoolFacilityStudentModel.AttendWithCrystal(avatar, mst, model =>
		{
			this.studentModels.Add(model);

			var control = this.LinkAvatar(avatar, false);
			this.ApplyStudent(control, model);

			onSuccess?.Invoke();
		});
	}

	void OnForceGraduate(Student student, int needCrystal, System.Action<int, Vector3> applyMethod)
	{
		student.ForceGraduate(needCrystal, applyMethod);
	}

	public MstSkillCurriculum GetMstSkillCurriculum(AvatarModel avatar)
	{
		var model = studentModels.Find(m => m.avatarId == avatar.id);
		// Null when the avatar has no record here.
		return model == null ? null : MstSkillCurriculum.FindByID(model.mstSkillCurriculumId);
	}

	/// <summary>
	/// Drops the avatar's records and clears the Student timer but leaves the avatar linked.
	/// </summary>
	public void Remove(AvatarControl control)
	{
		studentModels.RemoveAll(m => m.avatarId == control.Id);
		var student = control.GetComponent<Student>();
		if (student != null)
		{
			student.ClearRemainingTimer();
		}
	}

	/// <summary>
	/// Maps the world point to local space, shifts it by the grid base, subtracts the area base and
	/// converts it to UV; inside means 0 &lt;= uv &lt;= size on both axes, edges included.
	/// </summary>
	public bool InsideNoticeArea(Vector3 worldPos)
	{
		var p = NoticeLocalAreaBase;
		var s = NoticeLocalAreaSize;

		var localPos = transform.InverseTransformPoint(worldPos);
		Vector2 pos = localPos;
		pos += (Vector2)TerritorySettings.gridBase;
		pos -= p;

		Vector2 uv = TerritorySettings.transformToUV(pos);

		if (uv.x < 0 || uv.y < 0)
		{
			return false;
		}

		if (uv.x > s.x || uv.y > s.y)
		{
			return false;
		}

		return true;
	}
}
