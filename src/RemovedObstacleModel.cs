/*
 * Lists removed obstacles and removes one by master obstacle id, either normally or by the
 * alchemize endpoint. Both removal paths send the same form and differ only in the URL suffix.
 */
using System;
using ZaldeTia;
using Color = UnityEngine.Color;
using UniRx;
using UnityEngine;


public class RemovedObstacleModel : BaseModel {
  private static readonly string ResourcePath = "/api/obstacles";

  public int mstObstacleId;
  public int? mstObstacleDropId;

  /// <summary>
  /// A cold observable, so each subscription sends a new GET. It emits the parsed array once and
  /// then completes. Disposing the subscription does not cancel the request in flight.
  /// </summary>
  public static UniRx.IObservable<RemovedObstacleModel[]> Index() {
    return Observable.Create<RemovedObstacleModel[]>(
      (observer) => {
        Action<RemovedObstacleModel[]> callback = (models) => {
          observer.OnNext(models);
          observer.OnCompleted();
        };
        Net.HTTP.GetAndParse<RemovedObstacleModel[]>(ResourcePath, null, callback);
        return Disposable.Empty;
      }
    );
  }

  /// <summary>
  /// onSuccess is optional and is checked for null before the parsed model is handed on.
  /// </summary>
  public static void Remove(MstObstacle mstObstacle, Action<RemovedObstacleModel> onSuccess = null) {
    var wwwForm = new WWWForm();
    wwwForm.AddField("mst_obstacle_id", mstObstacle.id);
    Net.HTTP.DeleteAndParse<RemovedObstacleModel>(
      "{0}/{1}".F(ResourcePath, "remove"),
      wwwForm,
      (RemovedObstacleModel model) => {
        if (onSuccess != null) {
          onSuccess(model);
        }
      }
    );
  }

  public static void AlchemizeRemove(MstObstacle mstObstacle, Action<RemovedObstacleModel> onSuccess = null) {
    var wwwForm = new WWWForm();
    wwwForm.AddField("mst_obstacle_id", mstObstacle.id);
    Net.HTTP.DeleteAndParse<RemovedObstacleModel>(
      "{0}/{1}".F(ResourcePath, "alchemize_remove"),
      wwwForm,
      (RemovedObstacleModel model) => {
        if (onSuccess != null) {
          onSuccess(model);
        }
      }
    );
  }
}
