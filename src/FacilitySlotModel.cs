/*
 * Holds one facility slot's local state (recipe id, start and end time, completed flag) and sends
 * the server calls that move it between waiting, utilizing and completed. The utilize and
 * alchemize methods set the recipe id, startAt and endAt locally before sending. Collect clears
 * that state before sending, so the UI sees the new status without waiting for a reply. Utilize,
 * Complete and Collect pass a path and int parameters to a SlotRequestQue instead of sending
 * directly. The other calls each send their own request.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;

public class FacilitySlotModel : BaseModel
{
	private static readonly string ResourcePath = "/api/slots";

	public int facilityId;
	public int? mstItemRecipeId;
	public GameTime? startAt;
	public GameTime? endAt;
	public bool completed;
	public Supplement supplement;

	public enum Status
	{
		Waiting,
		Utilizing,
		Completed
	}

	public bool IsWating {
		get {
			return UtilizeStatus == Status.Waiting;
		}
	}

	public bool IsUtilizing {
		get {
			return UtilizeStatus == Status.Utilizing;
		}
	}

	public bool IsCompleted {
		get {
			return UtilizeStatus == Status.Completed;
		}
	}

	/// <summary>
	/// The order of checks matters: with no recipe id the slot is Waiting even if completed is
	/// still true. With a recipe and completed set it is Completed, and with a recipe but completed
	/// false it is Utilizing.
	/// </summary>
	public Status UtilizeStatus {
		get {
			if (!mstItemRecipeId.HasValue) {
				return Status.Waiting;
			}
			if (completed) {
				return Status.Completed;
			}
			return Status.Utilizing;
		}
	}

#pragma warning disable 0414

	private MstItemRecipe mstItemRecipe;
#pragma warning restore 0414

	/// <summary>
	/// Looks the recipe up by its id and caches it until the id changes. Returns null whenever no
	/// recipe id is set.
	/// The setter keeps the id matched to the assigned recipe.
	/// </summary>
	public MstItemRecipe MstItemRecipe {
		get {
			if (!mstItemRecipeId.HasValue) {
				return null;
			}
			// Reloads when the cached recipe's id differs from mstItemRecipeId, for example after
			// Utilize assigns the id directly without going through the setter.
			if (mstItemRecipe == null || mstItemRecipe.id != mstItemRecipeId.Value) {
				mstItemRecipe = MstItemRecipe.FindByID (mstItemRecipeId.Value);
			}
			return mstItemRecipe;
		}
		set {
			mstItemRecipe = value;
			if (value == null) {
				mstItemRecipeId = null;
			} else {
				mstItemRecipeId = value.id;
			}
		}
	}

	/// <summary>
	/// Returns false and leaves endAt as it is when no recipe is set or found.
	/// </summary>
	public bool SetEndAt (AvatarModel avatar)
	{
		if (MstItemRecipe == null) {
			Debug.Log ("SetEndAt: mstItemRecipe null.");
			return false;
		}
		// endAt becomes now plus the recipe's duration for this avatar, e.g. 300 seconds gives an
		// endAt five minutes from now.
		var seconds = MstItemRecipe.CompleteSeconds (avatar);
		endAt = GameTime.Now.AddSeconds (seconds);
		return true;
	}

	public void Create (int facilityID, bool isUsedCrystal, Action onSuccess = null)
	{
		WWWForm form = new WWWForm ();
		form.AddField ("facility_id", facilityID);
		string payWith = isUsedCrystal ? "crystal" : "money";
		form.AddField ("pay_with", payWith);

		// Only id, facilityId, mstItemRecipeId and endAt are copied from the response; startAt,
		// completed and supplement keep their current values.
		Net.HTTP.PostAndParse<FacilitySlotModel> (ResourcePath, form, delegate (FacilitySlotModel model) {
				id = model.id;
				facilityId = model.facilityId;
				mstItemRecipeId = model.mstItemRecipeId;
				endAt = model.endAt;
				if (onSuccess != null) {
					onSuccess ();
				}
			});
	}

	public void Utilize (SlotRequestQue slotRequestQue, AvatarModel avatar, int mstItemRecipeID, Action onSuccess = null)
	{
		mstItemRecipeId = mstItemRecipeID;

		startAt = GameTime.Now;
		// The result of SetEndAt is not checked; when no recipe is found, startAt is still updated
		// while endAt keeps its previous value.
		SetEndAt (avatar);

		var path = ResourcePath + "/utilize";
		var param = new Dictionary<string, int> ();
		// Keys are indexed by this slot's id, e.g. slot 12 gives "slots[12][avatar_id]";
		// avatar.id.Value throws if the avatar has no id.
		param.Add (string.Format ("slots[{0}][avatar_id]", id), avatar.id.Value);
		param.Add (string.Format ("slots[{0}][mst_item_recipe_id]", id), mstItemRecipeID);
		slotRequestQue.Enqueue (path, param, onSuccess);
	}

	public void CostumeUtilize (AvatarModel avatar, int mstItemRecipeID, int mstCostumeColorID, Action onSuccess = null)
	{
		mstItemRecipeId = mstItemRecipeID;

		startAt = GameTime.Now;
		SetEndAt (avatar);

		WWWForm form = new WWWForm ();
		form.AddField (string.Format ("slots[{0}][avatar_id]", id), avatar.id.Value);
		form.AddField (string.Format ("slots[{0}][mst_item_recipe_id]", id), mstItemRecipeID);
		form.AddField (string.Format ("slots[{0}][mst_costume_color_id]", id), mstCostumeColorID);
		Net.HTTP.Patch (ResourcePath + "/utilize", form, (http) => {
			if (onSuccess != null) {
				onSuccess ();
			}
		});

	}

	public void Alchemize (AvatarModel avatar, int mstItemRecipeID, Action onSuccess = null)
	{
		mstItemRecipeId = mstItemRecipeID;

		startAt = GameTime.Now;
		SetEndAt (avatar);

		WWWForm form = new WWWForm ();
		form.AddField ("avatar_id", avatar.id.Value);
		form.AddField ("mst_item_recipe_id", mstItemRecipeID);
		// Alchemize puts the slot id in the path, so its form fields carry no slot index, unlike
		// the utilize calls.
		Net.HTTP.Patch (ResourcePath + "/" + id + "/alchemize", form, (http) => {
			if (onSuccess != null) {
				onSuccess ();
			}
		});

	}

	public void CostumeAlchemize (AvatarModel avatar, int mstItemRecipeID, int mstCostumeColorID, Action onSuccess = null)
	{
		mstItemRecipeId = mstItemRecipeID;

		startAt = GameTime.Now;
		SetEndAt (avatar);

		WWWForm form = new WWWForm ();
		form.AddField ("avatar_id", avatar.id.Value);
		form.AddField ("mst_item_recipe_id", mstItemRecipeID);
		form.AddField ("mst_costume_color_id", mstCostumeColorID);
		Net.HTTP.Patch (ResourcePath + "/" + id + "/alchemize", form, (http) => {
			if (onSuccess != null) {
				onSuccess ();
			}
		});

	}

	public void ChopTime (Action onSuccess = null)
	{
		// Completed and endAt are changed only after the server accepts the request, unlike the
		// optimistic updates in the utilize methods.
		Action<ZaldeTia.HTTP> _onSuccess = delegate (ZaldeTia.HTTP http) {
			completed = true;
			endAt = GameTime.Now;
			if (onSuccess != null) {
				onSuccess ();
			}
		};

		Net.HTTP.Patch (ResourcePath + "/" + id + "/chop_time", null, _onSuccess);
	}


	public void Complete (SlotRequestQue slotRequestQue, Action onSuccess = null)
	{
		var path = ResourcePath + "/complete";
		var param = new Dictionary<string, int> ();
		// Complete changes no local fields. id.Value throws if the slot has no id yet, for example
		// before Create has succeeded.
		param.Add ("slot_ids[]", id.Value);
		slotRequestQue.Enqueue (path, param, onSuccess);
	}

	public void Collect (SlotRequestQue slotRequestQue, Action onSuccess = null)
	{
		// Clearing the recipe id here returns the slot to Waiting right away, before the queued
		// request is sent.
		completed = false;
		mstItemRecipeId = null;
		startAt = null;
		endAt = null;

		var path = ResourcePath + "/collect";
		var param = new Dictionary<string, int> ();
		param.Add ("slot_ids[]", id.Value);
		slotRequestQue.Enqueue (path, param, onSuccess);
	}

	/// <summary>
	/// Sends one PATCH with the given form and, on success, runs every non-null callback in the
	/// list, in list order.
	/// </summary>
	public static void RequestFromQue (string requestPath, WWWForm param, List<Action> onSuccessList) {
		Net.HTTP.Patch (requestPath, param, (http) => {
			foreach (var onSuccess in onSuccessList) {
				if (onSuccess != null) {
					onSuccess ();
				}
			}
		});
	}
}
