using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Appoints a member to a request of the business event, the user's own or a friend's. The
/// request's conditions are shown with how well the chosen member meets them. The member can be
/// chosen from the free workers, or a retired member (OB) can be sent by the server. The user's own
/// request can also be redrawn for another one. ActAppointment runs once a member is appointed, and
/// ActChangeRequest gets the redrawn request.
/// </summary>
public class BusinessAppointmentWindow : WindowUI
{
	[SerializeField]
	private BusinessDetail detail;

	[SerializeField]
	private UIAvatarView avatarView;

	[SerializeField]
	private UILabel avatarNameLabel;

	[SerializeField]
	private UILabel reasonableLabel;

	[SerializeField]
	private UIButton appointButton;

	[SerializeField]
	private UIButton obAssignButton;

	[SerializeField]
	private UILabel obCountLabel;

	[SerializeField]
	private UIButton changeRequestButton;

	public Action ActAppointment;

	public Action<BusinessRequestModel> ActChangeRequest;

	private BusinessModel businessModel;

	private BusinessRequestModel request;

	private AvatarModel selectedAvatar;

	private AvatarSelectWindow avatarSelectWindow;

	private bool IsOwnRequest
	{
		get
		{
			return businessModel.userId == request.userId;
		}
	}

	public void Initialize(BusinessModel businessModel, BusinessRequestModel request)
	{
		this.businessModel = businessModel;
		this.request = request;
		detail.Initialize(request);

		int obCount = businessModel.AssignedOBAvatars.Count;
		obCountLabel.text = string.Format("{0}/{1}", obCount, businessModel.maxObCount);
		obAssignButton.isEnabled = obCount < businessModel.maxObCount;
		changeRequestButton.gameObject.SetActive(IsOwnRequest);
		changeRequestButton.isEnabled = request.Avatar == null;

		SetAvatar(null);
	}

	private void SetAvatar(AvatarModel avatar)
	{
		selectedAvatar = avatar;
		appointButton.isEnabled = avatar != null;
		if (avatar == null)
		{
			avatarView.HideAvatar();
			avatarNameLabel.text = string.Empty;
			reasonableLabel.text = string.Empty;
			return;
		}
		avatarView.Initialize(avatar, false, AnimationStatus.Idle);
		avatarNameLabel.text = avatar.name;
		reasonableLabel.text = request.GetAvatarReasonable(avatar) + "%";
	}

	/// <summary>
	/// Free adult workers who are not already on the train, the best suited first.
	/// </summary>
	public void OnSelectAvatarButton()
	{
		if (avatarSelectWindow != null)
		{
			return;
		}
		List<AvatarModel> assigned = businessModel.AssignedAvatars;
		List<AvatarModel> candidates = SingletonBehaviour<AvatarManager>.Instance.Workers.FindAll(a =>
			a.CanBeginWork && a.IsAvailable && !a.IsWorking() && !assigned.Exists(b => b.id == a.id));
		if (candidates.Count == 0)
		{
			ButlerMessagePopup.Generate(Localization.Get("DoseNotHaveAnyWorkableAvatar"));
			return;
		}
		candidates.Sort((a, b) => request.GetAvatarReasonable(b).CompareTo(request.GetAvatarReasonable(a)));
		avatarSelectWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<AvatarSelectWindow>("AvatarSelectWindow");
		avatarSelectWindow.ReceiveSettingsWithoutEvent(Localization.Get("BusinessAppointmentWindow.AvatarSelect.Title"), DisplayNumType.None, candidates);
		avatarSelectWindow.onDecide = (List<AvatarModel> avatars) =>
		{
			if (!AlreadyDestroyed() && avatars.Count > 0)
			{
				SetAvatar(avatars[0]);
			}
		};
	}

	public void OnAppointButton()
	{
		if (selectedAvatar == null)
		{
			return;
		}
		AvatarModel avatar = selectedAvatar;
		appointButton.isEnabled = false;
		SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Normal);
		request.Assign(businessModel, avatar, () =>
		{
			SingletonBehaviour<UIManager>.Instance.Unlock();
			OnAssigned(request.Avatar);
		}, OnConflict);
	}

	/// <summary>
	/// The server picks the retired member who goes.
	/// </summary>
	public void OnOBAssignButton()
	{
		obAssignButton.isEnabled = false;
		SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Normal);
		request.OBAssign(businessModel, () =>
		{
			SingletonBehaviour<UIManager>.Instance.Unlock();
			OnAssigned(request.Avatar);
		}, OnConflict);
	}

	/// <summary>
	/// The appointed member walks to the train, then the caller is told and the window closes.
	/// </summary>
	private void OnAssigned(AvatarModel avatar)
	{
		if (avatar != null)
		{
			Train train = SingletonBehaviour<IngameTerritory>.Instance.GetTrain();
			if (train != null)
			{
				train.AssignAvatar(avatar);
			}
		}
		if (ActAppointment != null)
		{
			ActAppointment();
		}
		if (!AlreadyDestroyed())
		{
			Close();
		}
	}

	/// <summary>
	/// Replaces the user's own request with another one drawn by the server.
	/// </summary>
	public void OnChangeRequestButton()
	{
		if (!IsOwnRequest)
		{
			return;
		}
		changeRequestButton.isEnabled = false;
		SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Normal);
		request.Destroy((BusinessRequestModel redrawn) =>
		{
			SingletonBehaviour<UIManager>.Instance.Unlock();
			if (ActChangeRequest != null)
			{
				ActChangeRequest(redrawn);
			}
			if (!AlreadyDestroyed())
			{
				Close();
			}
		}, OnConflict);
	}

	private void OnConflict(string message)
	{
		SingletonBehaviour<UIManager>.Instance.Unlock();
		ConfirmDialog dialog = ConfirmDialog.Generate(message, "OK");
		dialog.onOK = (ConfirmDialog d) =>
		{
			if (!AlreadyDestroyed())
			{
				Close();
			}
		};
	}
}
