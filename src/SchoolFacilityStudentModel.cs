/*
 * Starts, ends and lists an avatar's school attendance on a skill curriculum. Attend and
 * ForceGraduate have crystal or force variants that post the same form to a different endpoint.
 * Graduation methods act on this instance's avatarId. Attend methods take the avatar and
 * curriculum as arguments and return the new student record.
 */
using System;
using UnityEngine;
using ZaldeTia;
using UniRx;


public class SchoolFacilityStudentModel : BaseModel {
  private static readonly string ResourcePath = "/api/school";

  public int? facilityId;
  public int avatarId;
  public string startAt;
  public string returnAt;
  public int mstSkillCurriculumId;

  /// <summary>
  /// Every callback here is optional and is checked for null before it runs.
  /// </summary>
  public void Graduate(Action onSuccess = null) {
    var wwwForm = new WWWForm();
    wwwForm.AddField("avatar_id", avatarId);
    Net.HTTP.Delete(
      "{0}/{1}".F(ResourcePath, "graduate"),
      wwwForm,
      (ZaldeTia.HTTP http) => { if (onSuccess != null) onSuccess(); }
    );
  }

  public void ForceGraduate(Action onSuccess = null) {
    var wwwForm = new WWWForm();
    wwwForm.AddField("avatar_id", avatarId);
    Net.HTTP.Delete(
      "{0}/{1}".F(ResourcePath, "force_graduate"),
      wwwForm,
      (ZaldeTia.HTTP http) => { if (onSuccess != null) onSuccess(); }
    );
  }

  public static void Attend(AvatarModel avatar, MstSkillCurriculum skillCurriculum, Action<SchoolFacilityStudentModel> onSuccess = null) {
    var wwwForm = new WWWForm();
    // The avatar id is sent as text through the nullable's ToString, while the curriculum id is
    // sent as an int.
    wwwForm.AddField("avatar_id", avatar.id.ToString());
    wwwForm.AddField("mst_skill_curriculum_id", skillCurriculum.id);
    Net.HTTP.PostAndParse<SchoolFacilityStudentModel>(
      "{0}/{1}".F(ResourcePath, "attend"),
      wwwForm,
      (SchoolFacilityStudentModel model) => { if (onSuccess != null) onSuccess(model); }
    );
  }

  /// <summary>
  /// Same form as Attend, posted to force_attend instead of attend.
  /// </summary>
  public static void AttendWithCrystal(AvatarModel avatar, MstSkillCurriculum skillCurriculum, Action<SchoolFacilityStudentModel> onSuccess = null) {
    var wwwForm = new WWWForm();
    wwwForm.AddField("avatar_id", avatar.id.ToString());
    wwwForm.AddField("mst_skill_curriculum_id", skillCurriculum.id);
    Net.HTTP.PostAndParse<SchoolFacilityStudentModel>(
      "{0}/{1}".F(ResourcePath, "force_attend"),
      wwwForm,
      (SchoolFacilityStudentModel model) => { if (onSuccess != null) onSuccess(model); }
    );
  }

  /// <summary>
  /// Same cold-observable pattern as other index calls. Each subscription issues one GET, emits
  /// once and completes, and unsubscribing cancels nothing.
  /// </summary>
  public static UniRx.IObservable<SchoolFacilityStudentModel[]> Index() {
    return Observable.Create<SchoolFacilityStudentModel[]>(
      (observer) => {
        Action<SchoolFacilityStudentModel[]> callback = (models) => {
          observer.OnNext(models);
          observer.OnCompleted();
        };
        Net.HTTP.GetAndParse<SchoolFacilityStudentModel[]>(ResourcePath, null, callback);
        return Disposable.Empty;
      }
    );
  }
}
