/*
 * Tracks one avatar placed in the nursery facility and wraps the nursery endpoints under
 * ResourcePath. Index fetches all students as a one-shot observable. Play, Praise and the two
 * force-return calls send an avatar id by PATCH, then overwrite this instance's fields from the
 * reply through Copy before running the success callback. Times arrive as strings and are parsed
 * to GameTime only when read.
 */
using ZaldeTia;
using System;
using UnityEngine;
using UniRx;

public class NurseryFacilityStudentModel : BaseModel
{
	public int? facilityId;
	
	public enum States
	{
		Pleasure      = 0,
		Expressionless = 1,
		Angry         = 2,
	}
	

	public int avatarId;
	
	public int praiseCount;
	
	public States state;
	
	public string startAt;
	
	public string returnAt;
	
	public string pleasureRecoverAt;
	
	public enum IncreasedStatuses
	{
		ExpPoint     = 0,
		Intelligence = 1,
		Vitality     = 2,
		Charm        = 3,
		IntelligenceMax = 4,
		VitalityMax  = 5,
		CharmMax     = 6,
		None         = 7,
	}
	

	public IncreasedStatuses increasedStatus;

	private bool isConnectingPraise = false;
	
	private static readonly string ResourcePath = "/api/nursery";


	public bool IsConnectingPraise {
		get { return isConnectingPraise; }
	}

	
	/// <summary>
	/// Allows praise while praiseCount is 0 through 11.
	/// </summary>
	public bool IsCanPraising {
		get { return praiseCount < 12; }
	}


	public GameTime? PleasureRecoverAt {
		get {
			// A null string yields a null time instead of being parsed.
			if (pleasureRecoverAt == null) {
				return default(GameTime?);
			}
			return GameTime.Parse(pleasureRecoverAt);
		}
	}
	
	
	/// <summary>
	/// Changes only the local count and sends nothing to the server.
	/// </summary>
	public void ResetPraiseCount()
	{
		praiseCount = 0;
	}


	public static UniRx.IObservable<NurseryFacilityStudentModel[]> Index()
	{
		return Observable.Create<NurseryFacilityStudentModel[]>(
			observer => {
				Action<NurseryFacilityStudentModel[]> OnNext = (NurseryFacilityStudentModel[] models) => {
					observer.OnNext(models);
					observer.OnCompleted();
				};

				Net.HTTP.GetAndParse<NurseryFacilityStudentModel[]>(
					ResourcePath,
					null,
					OnNext
				);
				return Disposable.Empty;
			}
		);
	}


	public void Play(int avatarID, Action onSuccess, Action onError = null)
	{
		var form = new WWWForm();
		// Sends the avatarID argument rather than this instance's avatarId, yet still copies the
		// reply into this instance.
		form.AddField("avatar_id", avatarID);
		
		Net.HTTP.PatchAndParse<NurseryFacilityStudentModel>(
			ResourcePath + "/play",
			form,
			(NurseryFacilityStudentModel model) => {
				Copy(model);
				onSuccess();
			}
		);
	}
	
	
	/// <summary>
	/// Drops repeated calls while a praise request is in flight. The flag is set before sending and
	/// cleared when the reply or the failure arrives.
	/// </summary>
	public void Praise(Action onSuccess, Action onError = null)
	{
		if (IsConnectingPraise) {
			return;
		}

		var form = new WWWForm();
		form.AddField("avatar_id", avatarId);

		isConnectingPraise = true;
		Net.HTTP.PatchAndParse<NurseryFacilityStudentModel>(
			ResourcePath + "/praise",
			form,
			(NurseryFacilityStudentModel model) => {
				isConnectingPraise = false;
				Copy(model);
				onSuccess();
			},
			null,
			(ZaldeTia.HTTP http) => {
				isConnectingPraise = false;
				if (onError != null) onError();
				return true;
			}
		);
	}


	public void ForceReturn(Action onSuccess)
	{
		var form = new WWWForm();
		form.AddField("avatar_id", avatarId);

		Net.HTTP.PatchAndParse<ForceReturnSuccess>(
			ResourcePath + "/force_return",
			form,
			(ForceReturnSuccess success) => {
				// The reply's nurseryReport is not used here. ForceReturnExistTutor is the call
				// that forwards it.
				Copy(success.nurseryFacilityStudent);
				if (onSuccess != null) {
					onSuccess();
				}
			}
		);
	}


	public void ForceReturnExistTutor(bool isAdult, Action<NurseryReportModel> onSuccess)
	{
		var form = new WWWForm();
		form.AddField("avatar_id", avatarId);

		// Asks for the return without crystal cost when the avatar is an adult or returnAt has
		// already passed. For example, a returnAt earlier than GameTime.Now adds the flag.
		// returnAt must hold a parseable time here.
		if (isAdult || GameTime.Parse(returnAt) <= GameTime.Now) {
			form.AddField("without_crystal", "true");
		}

		Net.HTTP.PatchAndParse<ForceReturnSuccess>(
			ResourcePath + "/force_return",
			form,
			(ForceReturnSuccess success) => {
				Copy(success.nurseryFacilityStudent);
				if (onSuccess != null) {
					onSuccess(success.nurseryReport);
				}
			}
		);
	}


	/// <summary>
	/// Copies from dest into this instance and leaves isConnectingPraise untouched, so a praise
	/// guard that is in flight survives a reply from another call.
	/// </summary>
	private void Copy(NurseryFacilityStudentModel dest)
	{
		id                 = dest.id;
		facilityId         = dest.facilityId;
		avatarId           = dest.avatarId;
		praiseCount        = dest.praiseCount;
		state              = dest.state;
		startAt            = dest.startAt;
		returnAt           = dest.returnAt;
		pleasureRecoverAt  = dest.pleasureRecoverAt;
		increasedStatus    = dest.increasedStatus;
	}


	public struct ForceReturnSuccess {
		public NurseryFacilityStudentModel nurseryFacilityStudent;

		public NurseryReportModel nurseryReport;
	}
}
