/*
 * Describes one tutorial step as serialized data: the starting popup, a field target, the butler
 * balloon, an arrow indicator and camera settings. Target resolves the GameObject the step points
 * at. That is either a facility chosen by category and index, or a temporary object placed at a
 * grid cell. FieldButlerFactory and IndicatorFactory place their UI from that object, and Cleanup
 * destroys the temporary one.
 */
using System;
using UnityEngine;

/// <summary>
/// チュートリアル1つの内容
/// </summary>
[Serializable]
public class Tutorial
{
	// チュートリアルのタイトル
	public string topic;
	// 完了時、直ぐに次のチュートリアルへ移行する
	public bool nextOnComplete;
	// 開始時に中央のポップアップを表示する
	public bool showPopup;
	// 中央のポップアップ詳細設定
	public Popup popup;
	// フィールド上の進行対象の設定
	public Target target;
	// 進行対象に進む為の説明バルーンの表示有無
	public bool showFieldButler;
	// 説明バルーンの詳細設定
	public FieldButlerFactory fieldButler;
	// 進行対象のタップを許可する
	public bool unlockTarget;
	// フィールドの進行対象に矢印を表示する
	public bool showIndicator;
	// 矢印の詳細設定
	public IndicatorFactory indicator;
	// カメラを進行対象へ向けて、タップされる為の移動を強制する
	public bool cameraFocusForce;
	// カメラの位置の補正
	public Vector2 cameraOffset = new Vector2();
	// カメラのスクロールのみ行う（ズームインしない）設定
	public bool cameraFixZoom;
	// カメラのスクロールのみ行う（ズームインしない）倍率
	public float cameraFixZoomSize;
	// このチュートリアルのイベント名（何でもOK）
	public string eventTag;

	/// <summary>
	/// フィールド上での進行が必要なイベントかどうか
	/// </summary>
	/// <value><c>true</c> if this instance is ingame required; otherwise, <c>false</c>.</value>
	public bool IsIngameRequired {
		get {
			// A step whose target type is None needs no interaction on the field.
			return target.type != Target.Type.None;
		}
	}

	/// <summary>
	/// ショップでの進行が可能な特別イベントかどうか
	/// </summary>
	/// <value><c>true</c> if this instance is shop usable; otherwise, <c>false</c>.</value>
	public bool IsShopUseable {
		get {
			// Only these three tags count, and they must match exactly, case included.
			return (eventTag == "BuyChicken" || eventTag == "BuyBakery" || eventTag == "BuyFeedMill");
		}
	}

	/// <summary>
	/// 開始時を中央ポップアップの種別
	/// </summary>
	[Serializable]
	public class Popup
	{
		// 種別
		public Type type;
		// 説明文
		public string description;
		// 表示アセット名
		public string asset;
		public enum Type
		{
			// バトラーイベント
			Butler,
			// アニメイベント
			Animation,
			// スライドイベント
			Slidable,
		}
	}

	/// <summary>
	/// 進行対象設定
	/// </summary>
	[Serializable]
	public class Target
	{
		// 種別
		public Type type;
		// オブジェクトにつけているtag文字列
		public string tag;
		// 施設種別
		public FacilityCategory facility;
		// 同じ施設種別が複数ある場合の個体指定
		public int facilityIndex;
		// UV座標で指定する場合
		public GridUV uv;

		/// <summary>
		/// Created by the first GetObject call for a UV target and reused by later calls. Unity
		/// does not serialize it because it is private.
		/// </summary>
		private GameObject temporaryTargetObject;

		public enum Type
		{
			// 指定無し
			None,
			// フィールド上オブジェクト
			FieldObject,
			// 建物などの施設
			Facility,
			// UV座標で指定する、一時オブジェクトを生成する
			UV
		}

		/// <summary>
		/// 進行対象のGameObjectを取得する
		/// </summary>
		/// <returns>The object.</returns>
		public GameObject GetObject()
		{
			if (type == Type.Facility) {
				var target = SingletonBehaviour<FacilityManager>.Instance.FindAll(f => f.MstData.category == facility);
				// Sorting by model id keeps facilityIndex stable, so index 0 is the matching
				// facility with the lowest id. An index at or past the count throws.
				target.Sort((l, r) => l.Model.id.Value.CompareTo(r.Model.id.Value));
				return target[facilityIndex].gameObject;
			} else if (type == Type.FieldObject) {
				Debug.Log("Target Type FieldObject not implement !!! ");
				return null;
			} else if (type == Type.UV) {
				if (temporaryTargetObject == null) {
					temporaryTargetObject = new GameObject("TutorialTarget");
					var fieldObject = temporaryTargetObject.AddComponent<TutorialFieldTarget>();
					fieldObject.SetGridPoint(uv);
				}
				return temporaryTargetObject;
				
			}
			return null;
		}

		/// <summary>
		/// GameObjectが生成された場合は、破棄する
		/// </summary>
		public void Cleanup()
		{
			// Only UV targets ever create this object, so for every other type this does nothing.
			if (temporaryTargetObject != null) {
				GameObject.Destroy(temporaryTargetObject);
			}
		}
	}

	/// <summary>
	/// 基本UIのバトラー発声の設定
	/// </summary>
	[Serializable]
	public class FieldButlerFactory
	{
		// バトラーへ設定するメッセージ
		public string message;
		public ButlerPostion position;
		public Vector2 offset;
		public enum ButlerPostion
		{
			Left,
			Right
		}

		/// <summary>
		/// 表示位置の取得
		/// </summary>
		/// <returns>The position.</returns>
		/// <param name="target">Target.</param>
		public Vector3 GetPosition(Target target)
		{
			var result = Vector3.zero;
			if (target.type != Target.Type.None) {
				var o = target.GetObject();
				var fieldObject = o.GetComponent<FieldObject>();
				// The balloon starts at the target object's center point.
				result = fieldObject.GetCenterPoint();
			
				if (target.type == Target.Type.Facility) {
					var facilityObject = fieldObject as FacilityBase;
					if (this.position == ButlerPostion.Left) {
						// Shifts by half the facility's width in grid cells toward the chosen
						// side. For example, a facility 4 cells wide moves 2 grid widths.
						result.x -= facilityObject.GetGridSize().u * TerritorySettings.gridWidth / 2;
					} else if (this.position == ButlerPostion.Right) {
						result.x += facilityObject.GetGridSize().u * TerritorySettings.gridWidth / 2;
					}
				}
			}
			// The offset is added in every case, so with no target the result is just the offset
			// from the origin.
			result.x += offset.x;
			result.y += offset.y;
			return result;
		}

	}

	/// <summary>
	/// 矢印インジケータの設定
	/// </summary>
	[Serializable]
	public class IndicatorFactory
	{
		public Indicator Generate(Target target)
		{
			var indicator = SingletonBehaviour<UIManager>.Instance.GenerateUI<Indicator>("Indicator");
			var targetObject = target.GetObject();
			indicator.Initialize(Indicator.Direction.Down, Indicator.Type.FieldObject, targetObject);
			indicator.BaseDepth = -2;
			return indicator;
		}
	}
}
