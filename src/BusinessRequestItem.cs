/*
 * Shows one business request in a list and keeps it current. Initialize stores the business and
 * request models, creates the remaining-time widget once and calls UpdateView. UpdateView decides
 * whether the button is tappable and which overlays, stars, labels and icons appear. A
 * BusinessCounter run by RemainingTimeExecuter drives the countdown; when it ends, OnComplete
 * redraws the item and raises onComplete. Spending crystals on the countdown finishes or readies
 * the request through the model, with the UI locked until a callback arrives.
 */
using System;
using UnityEngine;

public class BusinessRequestItem : MonoBehaviour
{
	[SerializeField]
	private AvatarIconView iconView;

	[SerializeField]
	private AvatarIconView helperIconView;

	[SerializeField]
	private UILabel businessLabel;

	[SerializeField]
	private UILabel collaboratorLabel;

	[SerializeField]
	private LevelStars stars;

	[SerializeField]
	private BusinessRequestStateObjects stateObjects;

	[SerializeField]
	private GameObject completeObj;

	[SerializeField]
	private GameObject appointmentObj;

	[SerializeField]
	private GameObject stateBaseObj;

	[SerializeField]
	private GameObject starBaseObj;

	[SerializeField]
	private GameObject starBgBaseObj;

	[SerializeField]
	private GameObject friendObj;

	[SerializeField]
	private GameObject disableObject;

	[SerializeField]
	private GameObject remainingTimePos;

	[SerializeField]
	private GameObject changingObject;

	[SerializeField]
	private UILabel emptyLabel;

	[SerializeField]
	private UISprite backgroundSprite;

	[SerializeField]
	private UISprite frameSprite;

	private BusinessRequestModel requestModel;

	private BusinessModel businessModel;

	/// <summary>
	/// The countdown now running; SetRemainingTimer replaces it and OnDestroy stops it.
	/// </summary>
	private BusinessCounter counter;

	private RemainingTime remainingTime;

	public Action<BusinessRequestModel> onTapped;

	public Action onComplete;

	public Action<BusinessRequestModel> onClear;

	public Action onConflictFinish;

	/// <summary>
	/// Lets subclasses swap the request model; the setter does not redraw, so UpdateView is what
	/// shows the new model.
	/// </summary>
	protected BusinessRequestModel RequestModel
	{
		set
		{
			requestModel = value;
		}
	}

	public virtual void Initialize(BusinessModel businessModel, BusinessRequestModel requestModel, int remainTimeDepth)
	{
		this.businessModel = businessModel;
		this.requestModel = requestModel;
		GenerateRemainingTime(remainTimeDepth);
		UpdateView();
	}

	/// <summary>
	/// While the state area is visible, the state label is rechecked every frame. The second
	/// argument, whether the current user owns the business, enables blinking.
	/// </summary>
	private void Update()
	{
		if (stateBaseObj.activeSelf)
		{
			stateObjects.UpdateState(requestModel, businessModel.userId == SingletonBehaviour<GameController>.Instance.User.id.Value);
		}
	}

	protected void UpdateView()
	{
		// The countdown is hidden first and is shown again only by a SetRemainingTimer call that
		// finds both times.
		remainingTime.gameObject.SetActive(false);
		UIButton component = GetComponent<UIButton>();
		if (businessModel.state == BusinessModel.State.Dispatched)
		{
			int? id = IngameController.Instance.BusinessModel.id;
			int? v = businessModel.id;
			// True when the in-game business and this business differ, counting a null id on just
			// one side as a difference.
			if (id.GetValueOrDefault() != v.GetValueOrDefault() || id.HasValue != v.HasValue)
			{
				// When viewing another business, the item is tappable only if the request belongs
				// to that business's owner and is assignable. It is never tappable if its id
				// already appears among the in-game business's friend requests.
				component.isEnabled = businessModel.userId == requestModel.userId && requestModel.IsAssignable;
				bool flag = IngameController.Instance.BusinessModel.friendBusinessRequests.Exists(delegate(BusinessRequestModel r)
				{
					int? id2 = r.id;
					int? v2 = requestModel.id;
					return id2.HasValue && id2.GetValueOrDefault() == v2.GetValueOrDefault() && id2.HasValue == v2.HasValue;
				});
				if (flag)
				{
					component.isEnabled = false;
				}
			}
			else
			{
				// When viewing the in-game business itself, the item is tappable only once an
				// avatar is assigned.
				component.isEnabled = requestModel.Avatar != null;
			}
			disableObject.SetActive(!component.isEnabled);
		}
		else
		{
			disableObject.SetActive(value: false);
			if (requestModel.IsNew() || requestModel.IsEnable)
			{
				component.isEnabled = true;
			}
			else
			{
				// The request is neither new nor enabled, so a countdown to its enable time starts
				// wherever the changing overlay exists.
				component.isEnabled = false;
				if (changingObject != null)
				{
					SetRemainingTimer();
					changingObject.SetActive(value: true);
				}
			}
		}
		if (emptyLabel != null)
		{
			emptyLabel.gameObject.SetActive(requestModel.IsNew());
		}
		// New requests show only the empty label; stars, names and state stay as they were.
		if (requestModel.IsNew())
		{
			return;
		}
		starBgBaseObj.SetActive(value: true);
		starBaseObj.SetActive(value: true);
		stars.SetSprites(requestModel.star);
		businessLabel.gameObject.SetActive(!requestModel.IsNew());
		businessLabel.text = requestModel.EvtBusinessRequest.name;
		if (requestModel.Avatar != null)
		{
			iconView.Model = requestModel.Avatar;
		}
		friendObj.SetActive(requestModel.IsDispatching);
		stateBaseObj.SetActive(requestModel.IsDispatching);
		if (requestModel.IsDispatching)
		{
			collaboratorLabel.text = Localization.Format("BusinessRequestItem.helperCount", requestModel.helperCount);
			stateObjects.UpdateState(requestModel, businessModel.userId == SingletonBehaviour<GameController>.Instance.User.id.Value);
			completeObj.SetActive(requestModel.IsCompleted);
		}
		if (changingObject != null)
		{
			changingObject.SetActive(!requestModel.IsEnable);
		}
		if (backgroundSprite != null)
		{
			backgroundSprite.gameObject.SetActive(requestModel.IsEnable);
		}
		if (frameSprite != null)
		{
			frameSprite.gameObject.SetActive(requestModel.IsEnable);
		}
		// These calls come after the dispatch-based ones above, so the final visibility of the
		// name, state area and stars follows IsEnable.
		businessLabel.gameObject.SetActive(requestModel.IsEnable);
		stateBaseObj.SetActive(requestModel.IsEnable);
		starBaseObj.SetActive(requestModel.IsEnable);
		starBgBaseObj.SetActive(requestModel.IsEnable);
		int num = businessModel.userId;
		int? id3 = SingletonBehaviour<GameController>.Instance.User.id;
		// This comparison is false when the user id is null. The countdown runs only for the
		// owner, while the business is dispatched and before the request is completed.
		if (num == id3.GetValueOrDefault() && id3.HasValue && businessModel.state == BusinessModel.State.Dispatched && !requestModel.IsCompleted)
		{
			SetRemainingTimer();
		}
		// For the owner or a completed request, the appointment mark shows only when an avatar is
		// assigned before dispatch and completion, and no helper lookup is made.
		if (businessModel.userId == SingletonBehaviour<GameController>.Instance.User.id.Value || requestModel.IsCompleted)
		{
			appointmentObj.SetActive(requestModel.avatar != null && businessModel.state != BusinessModel.State.Dispatched && !requestModel.IsCompleted);
			return;
		}
		// For a friend's request, this looks for the current user's helper entry pointing at this
		// request's id; a null id never matches.
		BusinessRequestHelperModel businessRequestHelperModel = businessModel.myHelpers.Find(delegate(BusinessRequestHelperModel helper)
		{
			int friendBusinessRequestId = helper.friendBusinessRequestId;
			int? id2 = requestModel.id;
			return friendBusinessRequestId == id2.GetValueOrDefault() && id2.HasValue;
		});
		if (businessRequestHelperModel != null)
		{
			appointmentObj.SetActive(requestModel.avatar != null && !requestModel.IsCompleted);
			helperIconView.Model = businessRequestHelperModel.Avatar;
		}
	}

	private void GenerateRemainingTime(int remainTimeDepth)
	{
		// Unity null check, so the widget is created only once per item even if Initialize is
		// called again.
		if (!(remainingTime != null))
		{
			remainingTime = SingletonBehaviour<UIManager>.Instance.GenerateUI<RemainingTime>("BusinessRequestRemainingTime");
			Util.Reparent(remainingTimePos, remainingTime.gameObject);
			remainingTime.BaseDepth = remainTimeDepth;
		}
	}

	private void SetRemainingTimer()
	{
		// The previous counter is stopped first so that only one timer per item keeps calling
		// OnComplete.
		if (counter != null)
		{
			RemainingTimeExecuter.StopTimer(counter);
		}
		counter = new BusinessCounter();
		counter.OnCompleted = OnComplete;
		GameTime? gameTime;
		GameTime? gameTime2;
		// During dispatch the span runs from the business start to the request end; otherwise it
		// runs from the request's redraw time to its enable time. If either end is missing, no
		// timer starts and the widget stays hidden.
		if (businessModel.IsDispatching)
		{
			gameTime = businessModel.startAt;
			gameTime2 = requestModel.endAt;
		}
		else
		{
			gameTime = requestModel.redrawAt;
			gameTime2 = requestModel.enableAt;
		}
		if (gameTime.HasValue && gameTime2.HasValue)
		{
			counter.Initialize(gameTime.Value, gameTime2.Value);
			RemainingTimeExecuter.StartTimer(counter);
			remainingTime.Initialize(counter);
			remainingTime.OnCrystalUsed = OnCrystalUsed;
			remainingTime.gameObject.SetActive(value: true);
		}
	}

	/// <summary>
	/// UpdateView may start a new timer here, for example when the request is still not enabled.
	/// </summary>
	private void OnComplete()
	{
		UpdateView();
		if (onComplete != null)
		{
			onComplete();
		}
	}

	/// <summary>
	/// Stops the timer so the executer no longer calls into this destroyed item.
	/// </summary>
	private void OnDestroy()
	{
		if (counter != null)
		{
			RemainingTimeExecuter.StopTimer(counter);
		}
	}

	private void OnCrystalUsed(int needCrystal, Action<int, Vector3> applyMethod)
	{
		// Crystals finish an enabled request and make any other request ready. Both paths lock the
		// UI and unlock it in every callback.
		if (requestModel.IsEnable)
		{
			SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Normal);
			requestModel.Finish(businessModel, delegate
			{
				SingletonBehaviour<UIManager>.Instance.Unlock();
				if (applyMethod != null)
				{
					// Unity null check: the item may be destroyed while the request is pending,
					// and the caller's applyMethod still runs.
					if (this != null)
					{
						OnComplete();
					}
					applyMethod(needCrystal, Vector3.zero);
				}
			}, delegate(string conflictMessage)
			{
				SingletonBehaviour<UIManager>.Instance.Unlock();
				// On conflict the crystal window closes and the conflict message is shown;
				// pressing OK raises onConflictFinish.
				remainingTime.CloseDiamondWindow();
				ConfirmDialog confirmDialog = ConfirmDialog.Generate(conflictMessage, "OK", null);
				confirmDialog.onOK = delegate
				{
					if (onConflictFinish != null)
					{
						onConflictFinish();
					}
				};
			});
		}
		else
		{
			SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Normal);
			requestModel.Ready(delegate
			{
				SingletonBehaviour<UIManager>.Instance.Unlock();
				if (applyMethod != null)
				{
					if (this != null)
					{
						OnComplete();
					}
					applyMethod(needCrystal, Vector3.zero);
				}
			});
		}
	}

	public void OnTap()
	{
		if (onTapped != null)
		{
			onTapped(requestModel);
		}
	}

	public void OnClearButton()
	{
		if (onClear != null)
		{
			onClear(requestModel);
		}
	}
}
