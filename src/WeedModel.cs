/*
 * Weeds on the map, handled through /api/weeds. Index wraps the callback-based request in an
 * Observable that emits the parsed array once and then completes. Remove and AlchemizeRemove each
 * delete a single weed by id and return the parsed weed. Grow sends the ids and positions of a
 * batch of weeds in one PATCH.
 */
using System;
using UniRx;
using UnityEngine;

public class WeedModel : BaseModel
{
	public RemainingCounter counter = new RemainingCounter();
	public string growAt;
	public int mstObstacleDropId;
	public int mstObstacleId;
	public int? posU;
	public int? posV;
	
	private static readonly string ResourcePath = "/api/weeds";
	
	public static UniRx.IObservable<WeedModel[]> Index()
	{
		// Each subscription sends its own request, because the work runs inside Create.
		return Observable.Create<WeedModel[]>(observer => {
			Action<WeedModel[]> _onSuccess = (models) => {
				observer.OnNext(models);
				observer.OnCompleted();
			};
			Net.HTTP.GetAndParse<WeedModel[]>(ResourcePath, null, _onSuccess);
			// The returned Disposable.Empty does nothing, so disposing the subscription does not
			// stop the request.
			return Disposable.Empty;
		});
	}
	
	/// <summary>
	/// HPが0になった雑草を削除
	/// </summary>
	public void Remove(Action<WeedModel> onSuccess = null)
	{
		// For example, id 7 gives /api/weeds/7/remove.
		Net.HTTP.DeleteAndParse<WeedModel>(string.Format("{0}/{1}/{2}", ResourcePath, id, "remove"), null, (model) => {
			if(onSuccess != null) onSuccess(model);
		});
	}
	
	/// <summary>
	/// 錬金範囲内かつ雑草HPが0の時に錬金時に削除
	/// </summary>
	public void AlchemizeRemove(Action<WeedModel> onSuccess = null)
	{
		Net.HTTP.DeleteAndParse<WeedModel>(string.Format("{0}/{1}/{2}", ResourcePath, id, "alchemize_remove"), null, (model) => {
			if(onSuccess != null) onSuccess(model);
		});
	}
	
	/// <summary>
	/// 雑草を加速成長させる
	/// </summary>
	public static void Grow(WeedModel[] models, Action Callback = null)
	{
		WWWForm form = new WWWForm();
		foreach(WeedModel model in models) {
			// Each weed adds three fields under the weeds[] keys, in the order id, pos_u, pos_v.
			// posU and posV must have values, since casting a null int? throws.
			form.AddField ("weeds[][id]", (int)model.id);
			form.AddField ("weeds[][pos_u]", (int)model.posU);
			form.AddField ("weeds[][pos_v]", (int)model.posV);
		}
		Net.HTTP.Patch(string.Format("{0}/{1}", ResourcePath, "grow"), form, (http) => {
			if(Callback != null) Callback();
		});
	}
}
