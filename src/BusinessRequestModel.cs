/*
 * Represents one business request slot, on the player's own business or a friend's, and scores how
 * well an avatar fits it. Dispatch state comes from endAt alone: null means nothing is running,
 * and the time left until endAt is bucketed using thresholds from the event settings. Assign,
 * OBAssign, Unassign and Finish pick the own-request or friend-request endpoint by comparing the
 * BusinessModel's userId with this request's, change local fields only in the success callback,
 * then refresh the BusinessModel. The first three send SelectingRequestDisplayNumber, so it must
 * be set beforehand, and reset it to 0 on success.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ZaldeTia;
using MiniJSON;

public class BusinessRequestModel : BaseModel {
	private const float CoefficientPlayer = 0.5f;
	private const float CoefficientMax = 100f;
	private const int ReasonableMax = 100;
	private const int ReasonableMin = 1;
	private const int DemeritMin = 0;
	private const int CoefficientMinusSkill = 20;
	private const int CoefficientMinusAge = 20;
	private const int CoefficientMinusGender = 80;
	private const int CoefficientMinusMarry = 80;
	private const int AgeDivMax = 5;
	/// <summary>
	/// Added to an 'under N' bound to get N-1, the largest value that still meets it, since those
	/// bounds pass only when the value is strictly below N.
	/// </summary>
	private const int lowerValue = -1;

	private static readonly string MyRequestApiPath = "/api/businesses/my_requests";
	private static readonly string FriendRequestApiPath = "/api/businesses/friend_requests";

	public int userId;
	public string userName;
	public int star;
	public GameTime enableAt;
	public AvatarModel avatar;
	public bool obFlg;
	public int helperCount;
	public int mstBusinessRequestId;
	public GameTime? endAt;
	public int displayNumber;
	public GameTime? redrawAt;
	public int businessId;

	public EvtBusiness.EvtBusinessRequest EvtBusinessRequest {
		get { return EvtBusiness.EvtBusinessRequest.FindById(mstBusinessRequestId); }
	}

	public List<EvtBusiness.EvtBusinessRequest.Condition> Conditions {
		get {
			// Only conditions for this request's star level apply; sorting by requirement puts
			// conditions on the same requirement next to each other.
			var conditions = EvtBusinessRequest.conditions.FindAll(b => b.star == star);
			conditions.Sort ((a, b) => a.requirement.CompareTo(b.requirement));
			return conditions;
		}
	}

	public AvatarModel Avatar {
		get {
			// With no stored avatar, a dispatched request returns AvatarModel.Dummy.Butler, and an
			// idle one returns null.
			if (avatar != null) {
				return avatar;
			} else if (IsDispatching) {
				return AvatarModel.Dummy.Butler;
			} else {
				return null;
			}
		}
		set {
			avatar = value;
		}
	}

	public enum State {
		Swift, Fine, Normal, Trouble, DeathMarch, Completed, Unknown
	}

	public State currentState {
		get {
			if (IsCompleted) {
				return State.Completed;
			}
			var now = GameTime.Now;
			if (!IsDispatching) {
				return State.Unknown;
			}
			// spendSeconds is the time still left until endAt, and the first threshold it falls
			// below decides the state; e.g. with swift 600 and fine 1800 seconds, 1000 seconds
			// left gives Fine, and anything at or over the trouble threshold gives DeathMarch.
			var spendSeconds = endAt.Value - now;
			var secondByState = Evt.Instance.evtBusiness.setting.secondByState;
			if (spendSeconds.TotalSeconds < secondByState.swift) {
				return State.Swift;
			} else if (spendSeconds.TotalSeconds < secondByState.fine) {
				return State.Fine;
			} else if (spendSeconds.TotalSeconds < secondByState.normal) {
				return State.Normal;
			} else if (spendSeconds.TotalSeconds < secondByState.trouble) {
				return State.Trouble;
			} else {
				return State.DeathMarch;
			}
		}
	}

	public bool IsDispatching {
		get {
			return endAt != null;
		}
	}

	public bool IsCompleted {
		get {
			// Only a dispatched request can be completed, and only once endAt lies in the past.
			return IsDispatching ? endAt < GameTime.Now : false;
		}
	}

	public bool IsAssignable {
		get {
			var state = currentState;
			// Because Unknown means nothing is dispatched, an assignable request is one that is
			// running, not yet finished and not in the Swift bucket.
			return !IsCompleted && state != State.Swift && state != State.Unknown;
		}
	}

	public bool IsEnable {
		get {
			// True once enableAt has passed; Ready moves enableAt to the current time.
			return enableAt < GameTime.Now;
		}
	}

	/// <summary>
	/// Averages a 0–100 score over the ability conditions, subtracts fixed penalties for unmet
	/// skill, age, gender and marriage conditions, and returns a score from 1 to 100; with no
	/// ability conditions the average is taken as 100.
	/// </summary>
	public int GetAvatarReasonable (AvatarModel avatar) {
		int reasonable = 0;
		var sum = 0f;
		var count = 0;
		var sumMinus = 0;
		var preVit = 0f;
		var preInt = 0f;
		var preCha = 0f;
		var prePer = 0f;
		var preAge = -1;
		foreach (var condition in Conditions) {
			float result = 0f;
			switch (condition.requirement) {
			case EvtBusiness.EvtBusinessRequest.Condition.Requirement.Vitality:
				// A met bound scores 100, otherwise the ratio to the bound, floored: 'at least 50'
				// with vitality 40 gives floor(40/50*100)=80, and 'under 30' with vitality 40
				// gives floor(29/40*100)=72.
				if ((condition.IsUpper && avatar.ability.vitality >= condition.value) 
				    || (!condition.IsUpper && avatar.ability.vitality < condition.value)) {
					result = CoefficientMax;
				} else {
					result = !condition.IsUpper ? (float)Math.Floor((float)(condition.value + lowerValue) / avatar.ability.vitality * CoefficientMax) : (float)Math.Floor(avatar.ability.vitality / (float)condition.value * CoefficientMax);
				}
				if (result <= 0) {
					result = 0;
				}
				// preVit holds the first score seen for this ability. If it was 100, that 100 is
				// taken back out of the sum and this score takes its place; if it was above 0 but
				// below 100, this condition adds 0. count and preVit change only while preVit is
				// still 0.
				if (preVit > 0) {
					if (preVit == CoefficientMax) {
						sum -= preVit;
					} else {
						result = 0;
					}
				}
				sum += result;
				if (preVit <= 0f) {
					count++;
					preVit = result;
				}
				break;
			case EvtBusiness.EvtBusinessRequest.Condition.Requirement.Intelligence:
				// Intelligence, charm and personality repeat the vitality scoring and
				// repeat-condition handling, each with its own pre variable.
				if ((condition.IsUpper && avatar.ability.intelligence >= condition.value) 
				    || (!condition.IsUpper && avatar.ability.intelligence < condition.value)) {
					result = CoefficientMax;
				} else {
					result = !condition.IsUpper ? (float)Math.Floor((float)(condition.value + lowerValue) / avatar.ability.intelligence * CoefficientMax) : (float)Math.Floor(avatar.ability.intelligence / (float)condition.value * CoefficientMax);
				}
				if (result <= 0) {
					result = 0;
				}
				if (preInt > 0) {
					if (preInt == CoefficientMax) {
						sum -= preInt;
					} else {
						result = 0;
					}
				}
				sum += result;
				if (preInt <= 0f) {
					count++;
					preInt = result;
				}
				break;
			case EvtBusiness.EvtBusinessRequest.Condition.Requirement.Charm:
				if ((condition.IsUpper && avatar.ability.charm >= condition.value) 
				    || (!condition.IsUpper && avatar.ability.charm < condition.value)) {
					result = CoefficientMax;
				} else {
					result = !condition.IsUpper ? (float)Math.Floor((float)(condition.value + lowerValue) / avatar.ability.charm * CoefficientMax) : (float)Math.Floor(avatar.ability.charm / (float)condition.value * CoefficientMax);
				}
				if (result <= 0) {
					result = 0;
				}
				if (preCha > 0) {
					if (preCha == CoefficientMax) {
						sum -= preCha;
					} else {
						result = 0;
					}
				}
				sum += result;
				if (preCha <= 0f) {
					count++;
					preCha = result;
				}
				break;
			case EvtBusiness.EvtBusinessRequest.Condition.Requirement.Personality:
				if ((condition.IsUpper && avatar.ability.personality >= condition.value) 
				    || (!condition.IsUpper && avatar.ability.personality < condition.value)) {
					result = CoefficientMax;
				} else {
					result = !condition.IsUpper ? (float)Math.Floor((float)(condition.value + lowerValue) / avatar.ability.personality * CoefficientMax) : (float)Math.Floor(avatar.ability.personality / (float)condition.value * CoefficientMax);
				}
				if (result <= 0) {
					result = 0;
				}
				if (prePer > 0) {
					if (prePer == CoefficientMax) {
						sum -= prePer;
					} else {
						result = 0;
					}
				}
				sum += result;
				if (prePer <= 0f) {
					count++;
					prePer = result;
				}
				break;
			case EvtBusiness.EvtBusinessRequest.Condition.Requirement.Farming:
				// Each missing skill level costs 20 points: requirement 5 with level 2 subtracts
				// 60. The other skill cases work the same way.
				if (avatar.skill.FarmingLevel >= condition.value) {
					sumMinus += 0;
				} else {
					var subtract = condition.value - avatar.skill.FarmingLevel;
					sumMinus += CoefficientMinusSkill * subtract;
				}
				break;
			case EvtBusiness.EvtBusinessRequest.Condition.Requirement.Fishing:
				if (avatar.skill.FishingLevel >= condition.value) {
					sumMinus += 0;
				} else {
					var subtract = condition.value - avatar.skill.FishingLevel;
					sumMinus += CoefficientMinusSkill * subtract;
				}
				break;
			case EvtBusiness.EvtBusinessRequest.Condition.Requirement.Hunting:
				if (avatar.skill.HuntingLevel >= condition.value) {
					sumMinus += 0;
				} else {
					var subtract = condition.value - avatar.skill.HuntingLevel;
					sumMinus += CoefficientMinusSkill * subtract;
				}
				break;
			case EvtBusiness.EvtBusinessRequest.Condition.Requirement.Mining:
				if (avatar.skill.MiningLevel >= condition.value) {
					sumMinus += 0;
				} else {
					var subtract = condition.value - avatar.skill.MiningLevel;
					sumMinus += CoefficientMinusSkill * subtract;
				}
				break;
			case EvtBusiness.EvtBusinessRequest.Condition.Requirement.Smithing:
				if (avatar.skill.SmithingLevel >= condition.value) {
					sumMinus += 0;
				} else {
					var subtract = condition.value - avatar.skill.SmithingLevel;
					sumMinus += CoefficientMinusSkill * subtract;
				}
				break;
			case EvtBusiness.EvtBusinessRequest.Condition.Requirement.Cooking:
				if (avatar.skill.CookingLevel >= condition.value) {
					sumMinus += 0;
				} else {
					var subtract = condition.value - avatar.skill.CookingLevel;
					sumMinus += CoefficientMinusSkill * subtract;
				}
				break;
			case EvtBusiness.EvtBusinessRequest.Condition.Requirement.Tailoring:
				if (avatar.skill.TailoringLevel >= condition.value) {
					sumMinus += 0;
				} else {
					var subtract = condition.value - avatar.skill.TailoringLevel;
					sumMinus += CoefficientMinusSkill * subtract;
				}
				break;
			case EvtBusiness.EvtBusinessRequest.Condition.Requirement.Age:
				var age = 0;
				// Each year outside the bound costs 20, capped at 5 years or 100 points: 'at least
				// 20' with age 17 subtracts 60, and 'under 30' with age 32 subtracts
				// (32-29)*20=60.
				if ((condition.IsUpper && avatar.Age >= condition.value) || (!condition.IsUpper && avatar.Age < condition.value)) {
					age = 0;
				} else {
					var subtract = !condition.IsUpper ? avatar.Age - (condition.value + lowerValue) : condition.value - avatar.Age;
					if (subtract > AgeDivMax) {
						subtract = AgeDivMax;
					}
					age = CoefficientMinusAge * subtract;
				}
				// Once an earlier age condition produced a penalty, later ones add nothing; preAge
				// keeps only the first age result.
				if (preAge >= 0 && preAge > 0) {
					age = 0;
				}
				sumMinus += age;
				if (preAge < 0) { 
					preAge = age;
				}
				break;
			case EvtBusiness.EvtBusinessRequest.Condition.Requirement.Gender:
				// Value 0 asks for a male avatar, any other value a female one; a mismatch costs
				// 80.
				var i = (condition.value == 0 ? AvatarModel.Gender.Male : AvatarModel.Gender.Female);
				if (avatar.gender.Equals(i)) {
					sumMinus += 0;
				} else {
					sumMinus += CoefficientMinusGender;
				}
				break;
			case EvtBusiness.EvtBusinessRequest.Condition.Requirement.Marry:
				// Any positive value asks for a married avatar, 0 or less an unmarried one; a
				// mismatch costs 80.
				var isMarry = condition.value > 0;
				if (avatar.IsMarried == isMarry) {
					sumMinus += 0;
				} else {
					sumMinus += CoefficientMinusMarry;
				}
				break;
			}
		}
		// E.g. ability scores 80 and 100 average to 90; a 60-point skill penalty then leaves 30.
		if (count > 0) {
			sum /= (float)count;
			reasonable = (int)Math.Floor(sum);
		} else {
			reasonable = ReasonableMax;
		}
		reasonable -= sumMinus;
		// Penalties can push the score to zero or below; it is raised to 1 so the result never
		// drops under 1.
		if (reasonable <= 0) {
			reasonable = ReasonableMin;
		}
		return reasonable;
	}

	/// <summary>
	/// Sends the chosen avatar and display number to the assign endpoint. For a friend's request
	/// the response also carries a helper record, which is handed to ResetMyHelper after the
	/// request itself is reset.
	/// </summary>
	public void Assign(BusinessModel businessModel, AvatarModel avatar, Action onSuccess, Action<string> onConflict) {
		WWWForm form = new WWWForm();
		form.AddField("avatar_id", avatar.id.ToString());
		form.AddField("display_number", businessModel.SelectingRequestDisplayNumber);

		if (businessModel.userId == userId) {
			Net.HTTP.PatchAndParse<HTTP>(string.Format("{0}/{1}/assign", MyRequestApiPath, id),
				form,
				http => {
					Avatar = avatar;
					obFlg = false;
					// The display number is copied from the current selection before the selection
					// is cleared further down.
					displayNumber = businessModel.SelectingRequestDisplayNumber;
					businessModel.ResetBusinessRequest(this);
					businessModel.SelectingRequestDisplayNumber = 0;
					onSuccess();
				},
				str => {
					onConflict(str);
				});
		} else {
			Net.HTTP.PatchAndParse<FriendAssigned>(string.Format("{0}/{1}/assign", FriendRequestApiPath, id),
				form,
				friendAssigned => {
					Avatar = avatar;
					obFlg = false;
					displayNumber = businessModel.SelectingRequestDisplayNumber;
					businessModel.ResetBusinessRequest(this);
					businessModel.ResetMyHelper(this, friendAssigned.myHelper);
					businessModel.SelectingRequestDisplayNumber = 0;
					onSuccess();
				},
				str => {
					onConflict(str);
				});
		}
	}

	public struct FriendAssigned {
		public BusinessRequestHelperModel myHelper;
	}

	/// <summary>
	/// Like Assign but sends no avatar: the server supplies it, directly in the response for own
	/// requests or inside the helper record for friends' requests, and obFlg marks the slot as
	/// filled this way.
	/// </summary>
	public void OBAssign(BusinessModel businessModel, Action onSuccess, Action<string> onConflict) {
		WWWForm form = new WWWForm();
		form.AddField("display_number", businessModel.SelectingRequestDisplayNumber);

		if (businessModel.userId == userId) {
			Net.HTTP.PatchAndParse<OBAssigned>(string.Format("{0}/{1}/ob_assign", MyRequestApiPath, id),
				form,
				obAssigned => {
					Avatar = obAssigned.avatar;
					obFlg = true;
					displayNumber = businessModel.SelectingRequestDisplayNumber;
					businessModel.ResetBusinessRequest(this);
					businessModel.SelectingRequestDisplayNumber = 0;
					onSuccess();
				},
				str => {
					onConflict(str);
				});
		} else {
			Net.HTTP.PatchAndParse<FriendAssigned>(string.Format("{0}/{1}/ob_assign", FriendRequestApiPath, id),
				form,
				friendAssigned => {
					Avatar = friendAssigned.myHelper.Avatar;
					obFlg = true;
					displayNumber = businessModel.SelectingRequestDisplayNumber;
					businessModel.ResetBusinessRequest(this);
					businessModel.ResetMyHelper(this, friendAssigned.myHelper);
					businessModel.SelectingRequestDisplayNumber = 0;
					onSuccess();
				},
				str => {
					onConflict(str);
				});
		}
	}

	public struct OBAssigned {
		public AvatarModel avatar;
	}

	/// <summary>
	/// Clears the avatar only after the server accepts.
	/// </summary>
	public void Unassign(BusinessModel businessModel, Action onSuccess, Action<string> onConflict) {
		WWWForm form = new WWWForm();
		form.AddField("display_number", businessModel.SelectingRequestDisplayNumber);

		if (businessModel.userId == userId) {
			Net.HTTP.Patch(string.Format("{0}/{1}/unassign", MyRequestApiPath, id),
				form,
				http => {
					Avatar = null;
					obFlg = false;
					businessModel.ResetBusinessRequest(this);
					businessModel.SelectingRequestDisplayNumber = 0;
					onSuccess();
				},
				message => {
					onConflict(message);
				});
		} else {
			// For a friend's request the slot is not reset in place: the request and the myHelpers
			// entries pointing at it are removed, and empty friend slots are added back.
			Net.HTTP.Patch(string.Format("{0}/{1}/unassign", FriendRequestApiPath, id),
				form,
				http => {
					Avatar = null;
					obFlg = false;
					businessModel.RemoveAllExistsFriendBusinessRequests(this);
					businessModel.myHelpers.RemoveAll(h => h.friendBusinessRequestId == id);
					businessModel.AddEmptyFriendRequests();
					businessModel.SelectingRequestDisplayNumber = 0;
					onSuccess();
				},
				message => {
					onConflict(message);
				});
		}
	}

	/// <summary>
	/// enableAt is moved to now before the request goes out, so the request counts as enabled
	/// locally without waiting for the reply; onSuccess is optional.
	/// </summary>
	public void Ready(Action onSuccess = null) {
		enableAt = GameTime.Now;
		Net.HTTP.PatchAndParse<HTTP>(string.Format("{0}/{1}/ready", MyRequestApiPath, id),
			null,
			http => {
				if (onSuccess != null) {
					onSuccess();
				}
		});
	}

	/// <summary>
	/// endAt.Value is read when building the form, so Finish needs a dispatched request with a
	/// non-null endAt.
	/// </summary>
	public void Finish(BusinessModel businessModel, Action onSuccess, Action<string> onConflict) {
		WWWForm form = new WWWForm();
		form.AddField("end_at", endAt.Value.ToString("R"));
		if (businessModel.userId == userId) {
			Net.HTTP.Patch(string.Format("{0}/{1}/finish", MyRequestApiPath, id), form,
				http => {
					// Setting endAt to now makes IsCompleted true as soon as time moves on, and
					// the business endAt is then recomputed from LastRequestEndAt.
					endAt = GameTime.Now;
					businessModel.endAt = businessModel.LastRequestEndAt;
					if (onSuccess != null) {
						onSuccess();
					}
				},
				str => {
					onConflict(str);
				});
		} else {
			Net.HTTP.Patch(string.Format("{0}/{1}/finish", FriendRequestApiPath, id), form,
				http => {
					endAt = GameTime.Now;
					businessModel.endAt = businessModel.LastRequestEndAt;
					if (onSuccess != null) {
						onSuccess();
					}
				},
				str => {
					onConflict(str);
				});
		}
	}

	/// <summary>
	/// Deletes through the own-request path with no owner check, and passes the parsed response
	/// model to onSuccess.
	/// </summary>
	public void Destroy(Action<BusinessRequestModel> onSuccess, Action<string> onConflict) {
		Action<BusinessRequestModel> handler = (BusinessRequestModel model) => {
			onSuccess(model);
		};

		Net.HTTP.DeleteAndParse(string.Format("{0}/{1}", MyRequestApiPath, id), null, handler, (string message) => {
			onConflict(message);
		});

	}

	/// <summary>
	/// Chooses the path by comparing the given request's userId with this request's, then passes
	/// the request and helper list from the response to onSuccess; no failure handler is given.
	/// </summary>
	public void Helpers(BusinessRequestModel businessRequestModel, Action<BusinessRequestModel, List<BusinessRequestHelperModel>> onSuccess) {
		if (businessRequestModel.userId == userId) {
			Net.HTTP.GetAndParse<RequestHelpers>(string.Format("{0}/{1}/helpers", MyRequestApiPath, id), null,
				requestHelpers => {
					onSuccess(requestHelpers.businessRequest, requestHelpers.businessRequestHelpers);
				});
		} else {
			Net.HTTP.GetAndParse<RequestHelpers>(string.Format("{0}/{1}/helpers", FriendRequestApiPath, id), null,
				requestHelpers => {
					onSuccess(requestHelpers.businessRequest, requestHelpers.businessRequestHelpers);
				});
		}
	}

	public struct RequestHelpers {
		public BusinessRequestModel businessRequest;
		public List<BusinessRequestHelperModel> businessRequestHelpers;
	}
}
