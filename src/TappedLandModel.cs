/*
 * Land the player has opened: Index loads the opened lands as an observable array, and Create and
 * CreateByCrystal post a land id to open one, in the normal way or with crystals.
 */
using System;
using UnityEngine;
using Net;

public class TappedLandModel : BaseModel
{
	private static string ResourcePath = "/api/lands";

    public int landId;

	/// <summary>
	/// The observable emits the parsed array once and completes; disposing it does not cancel the
	/// request.
	/// </summary>
	public static UniRx.IObservable<TappedLandModel[]> Index()
	{
		return UniRx.Observable.Create<TappedLandModel[]>(
			observer =>
			{
		        Net.HTTP.GetAndParse<TappedLandModel[]>(ResourcePath, 
					null, 
					models =>
					{
						observer.OnNext(models);
						observer.OnCompleted();
					});
		        return UniRx.Disposable.Empty;
			});

	}

    public static void Create(int landId, Action onSuccess = null)
    {
        WWWForm param = new WWWForm();
        param.AddField("land_id", landId);

        // The parsed model is discarded; callers only get the success signal.
        Net.HTTP.PostAndParse<TappedLandModel>(
            ResourcePath,
            param,
            model =>
			{
				if (onSuccess != null)
				{
                	onSuccess();
				}
            });
    }

    /// <summary>
    /// Same request as Create but posted to create_by_crystal.
    /// </summary>
    public static void CreateByCrystal(int landId, Action onSuccess = null)
	{
		WWWForm param = new WWWForm();
		param.AddField("land_id", landId);

		Net.HTTP.PostAndParse<TappedLandModel>(
            ResourcePath + "/create_by_crystal",
			param,
			model =>
			{
				if (onSuccess != null)
				{
					onSuccess();
				}
			});
	}
}
