/*
 * Tutor hired for the nursery. Index fetches the tutor state and, if the current tutor's time is
 * over, first calls Leave and merges the returned nursery reports into the result. Subscribers
 * therefore get no expired tutor. Create hires a tutor for a number of hours in a category.
 */
using System;
using UnityEngine;
using Net;

using UniRx;

using System.Collections.Generic;

public class TutorModel : BaseModel
{
    public MstTutorCategory category;
    public GameTime createdAt;
    public GameTime completeAt;
    static readonly string ApiPath = "/api/tutor";
    /// <summary>
    /// The NPC avatar is looked up from the category each time it is read.
    /// </summary>
    public NPCAvatar NPCAvatar { get { return MstTutor.CategoryToNPCAvatar(category); } }
	public static bool CanCalledFreeTutor
	{
		get;
		set;
	}

    public static UniRx.IObservable<Tutor> Index()
    {
        return UniRx.Observable.Create<Tutor>(
            observer =>
            {
				Net.HTTP.GetAndParse<Tutor>(ApiPath,
										param: null,
										onSuccess: tutor =>
										{
											TutorModel tutorModel = tutor.tutor;
											// A tutor whose completeAt has passed is sent away
											// before emitting, and the result carries no tutor.
											if (tutorModel != null && tutorModel.completeAt <= GameTime.Now)
											{
												tutorModel.Leave(new_nurseryReports =>
												{
													var reports = new List<NurseryReportModel>();
													// Reports from the GET come first and reports
													// returned by Leave are appended after them.
													if (tutor.nurseryReports != null)
													{
														reports.AddRange(tutor.nurseryReports);
													}
													reports.AddRange(new_nurseryReports);
													tutor.nurseryReports = reports.ToArray();

													tutor.tutor = null;
													observer.OnNext(tutor);
													observer.OnCompleted();
												});
											}
											else
											{
												observer.OnNext(tutor);
												observer.OnCompleted();
											}
										});
                return UniRx.Disposable.Empty;
            });
    }

	/// <summary>
	/// The hour count and category are sent as integers; a conflict handler is optional.
	/// </summary>
	public static void Create(int hour, MstTutorCategory category, Action<TutorModel> onSuccess, Action<string> onConflict = null)
    {
        WWWForm param = new WWWForm();
        param.AddField("hour", hour);
        param.AddField("category", (int)category);
		Net.HTTP.PostAndParse<TutorModel>(ApiPath, param,
		                                  onSuccess: model => onSuccess(model),
		                                  onConflict: str =>
		                                  {
		                                      if (onConflict != null)
		                                      {
		                                          onConflict(str);
		                                      }
		                                  });
    }

    public void Leave(Action<NurseryReportModel[]> onSuccess)
    {
		Action<NurseryReportModel[]> newSuccess = (models) =>
		{
			onSuccess(models);
		};
		// PATCH to the leave endpoint with no form body; the parsed report array goes to
		// onSuccess.
		Net.HTTP.PatchAndParse<NurseryReportModel[]>(ApiPath + "/leave",
												  param: null,
												  onSuccess: newSuccess);
    }
}
/// <summary>
/// Shape of the tutor index response: the free flag, the current tutor if any, and pending nursery
/// reports.
/// </summary>
public class Tutor
{
	public bool freeFlg;
	public TutorModel tutor;
	public NurseryReportModel[] nurseryReports;
}
