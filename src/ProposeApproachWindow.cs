/*
 * Proposal dialog showing the player's avatar and the partner's avatar side by side. Initialize
 * stores both avatars and has to run before the buttons are used, because each button handler
 * passes the stored player avatar to its callback. SetView and its agony, retry and cancel
 * variants fill the message and button labels through UpdateView, then switch on an extra icon or
 * rebuild part of the layout. Each button handler closes the window before invoking its callback.
 */
using UnityEngine;

/// <summary>
/// プロポーズ要求View
/// </summary>
public class ProposeApproachWindow : WindowUI
{
	#region SerializeFields

	[SerializeField]
	UILabel descriptionLabel;

	[SerializeField]
	UILabel subMessageLabel;

	[SerializeField]
	GameObject okButton;

	[SerializeField]
	GameObject cancelButton;


	[SerializeField]
	UILabel okButtonLabel;

	[SerializeField]
	UILabel cancelButtonLabel;

	[SerializeField]
	UIAvatarView avatarView;

	[SerializeField]
	GameObject familyHeadIcon;

	[SerializeField]
	GameObject retryIcon;

	[SerializeField]
	UIAvatarView partnerAvatarView;

	[SerializeField]
	GameObject agonyIcon;
	
	[SerializeField]
	GameObject descriptionOption;

	/// <summary>
	/// Read-only access to the main message label that UpdateView writes.
	/// </summary>
	public UILabel DescriptionLabel {
		get {
			return descriptionLabel;
		}
	}

	[SerializeField]
	UIGrid discriptionContents;

	[SerializeField]
	GameObject closeButton;
	[SerializeField]
	Prefab waitTimeLabelPrefab;

	[SerializeField]
	GameObject detailButton;

	Transform otherThumbnail;
	#endregion

	#region Actions

	public System.Action<AvatarModel> onOK;
	public System.Action<AvatarModel> onCancel;
	public System.Action onDetail;

	#endregion

	#region Public Methods

	AvatarModel myAvatar;
	AvatarModel targetAvatar;

	public void Initialize (AvatarModel my, AvatarModel target)
	{
		myAvatar = my;
		targetAvatar = target;

		avatarView.Initialize (myAvatar, true, AnimationStatus.Idle);
		partnerAvatarView.Initialize (targetAvatar, false, AnimationStatus.Idle);
		// The family-head badge reflects only the player's avatar; the partner's status is not
		// shown.
		familyHeadIcon.SetActive (myAvatar.IsHead);
		
	}


	/// <param name="message">Message.</param>
	/// <param name="okString">Ok string.</param>
	/// <param name="cancelString">Cancel string.</param>
	public void SetView (string message, string subMessage, string okString, string cancelString = null)
	{
		// Thin public entry to UpdateView; the agony, retry and cancel setters all pass through
		// here.
		UpdateView (message, subMessage, okString, cancelString);
	}

	/// <summary>
	/// 絶望的な時の状態にする
	/// </summary>
	/// <param name="message">Message.</param>
	/// <param name="okString">Ok string.</param>
	/// <param name="cancelString">Cancel string.</param>
	public void SetAgonyView (string message, string okString, string cancelString)
	{
		// An empty sub message makes UpdateView hide the sub-message label, so the agony view
		// shows only the main message and its icon.
		SetView (message, string.Empty, okString, cancelString);
		agonyIcon.SetActive (true);
	}

	/// <summary>
	/// プロポーズViewの機能を取り消しViewに変更する
	/// </summary>
	/// <param name="proposalModel">Proposal model.</param>
	/// <param name="message">Message.</param>
	/// <param name="okString">Ok string.</param>
	public void SetCancelView (ProposalModel proposalModel, string message, string okString)
	{
		//取り消しViewにする
		Util.DeleteAllChildren (okButton.transform);
		// Reparents the cancel button's children onto the emptied OK button, so the OK button now
		// carries the cancel button's visuals and label.
		Util.ChangeParentAllChildren (cancelButton.transform, okButton.transform);
		// From here both label fields refer to the same label, so UpdateView writes okString onto
		// the moved cancel label. The null cancelString passed next then hides the now-empty
		// cancel button.
		okButtonLabel = cancelButtonLabel;
		//メイン部分の更新
		SetView (message, string.Empty, okString, null);
		//有効時間部分のviewの更新
		SetClose ();
		detailButton.SetActive (true);
		descriptionOption.SetActive (true);
		// The wait-time label is created under descriptionOption and given the proposal's
		// invalidateAt, so it shows the time left before the proposal lapses. repositionNow then
		// asks the grid to lay out the new child.
		GameObject waitTimeLabelObject = Util.InstantiateTo (descriptionOption, waitTimeLabelPrefab);
		ProposeWaitTimeLabel waitTimeLabel = waitTimeLabelObject.GetComponent<ProposeWaitTimeLabel> ();
		waitTimeLabel.Initialize (proposalModel.invalidateAt);
		discriptionContents.repositionNow = true;
		// disableBackButton comes from WindowUI; the cancel view allows the back button again.
		disableBackButton = false;

	}

	/// <summary>
	/// リトライview
	/// </summary>
	/// <param name="message">Message.</param>
	/// <param name="okString">Ok string.</param>
	/// <param name="cancelString">Cancel string.</param>
	public void SetRetryView (string message, string okString, string cancelString)
	{
		SetView (message, string.Empty, okString, cancelString);
		retryIcon.SetActive (true);
	}

	public void DetailButtonSetActive (bool active)
	{
		detailButton.SetActive (active);
	}

	/// <summary>
	/// Close状態にする
	/// </summary>
	void SetClose ()
	{
		closeButton.SetActive (true);
	}

	void UpdateView (string message, string subMessage, string okString, string cancelString = null)
	{
		descriptionLabel.text = message;
		okButtonLabel.text = okString;
		// A null cancelString hides the cancel button. Nothing in this class shows it again, so
		// once it is hidden on an instance it stays off.
		if (cancelString != null) {
			cancelButtonLabel.text = cancelString;
		} else {
			cancelButton.gameObject.SetActive (false);
		}
		//subメッセージがnull及び空文字列でない時のみ表示する
		if (subMessage != null && subMessage != string.Empty && subMessageLabel != null) {
			// subMessageLabel is optional: when it is not assigned, both branches are skipped and
			// only the main message is set.
			subMessageLabel.text = subMessage;
			subMessageLabel.gameObject.SetActive (true);
		} else if (subMessageLabel != null) {
			subMessageLabel.gameObject.SetActive (false);
		}
	}



	#endregion

	#region Contents Events

	public void OnOKButtonClicked ()
	{
		Close ();
		if (onOK != null) {
			// OK and Cancel both report the player's own avatar, not the target, and only after
			// Close has been called.
			onOK (myAvatar);
		}
	}

	public void OnCancelButtonClicked ()
	{
		Close ();
		if (onCancel != null) {
			onCancel (myAvatar);
		}
	}

	public void OnDetailButtonClicked ()
	{
		Close ();
		if (onDetail != null) {
			onDetail ();
		}
	}

	#endregion

}
