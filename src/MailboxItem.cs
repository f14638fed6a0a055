/*
 * Draws one letter as a row: its title, how many days ago it was sent, a read or unread mark, and
 * four exist/nothing sprite pairs for an attached item, money, crystal and decoration. Initialize
 * stores the LetterModel and draws it. OnTap passes the model to the tap listener and then
 * redraws. Any change the listener makes to the model, such as marking it read, therefore shows up
 * at once. In each pair exactly one sprite is active.
 */
using UnityEngine;
using System;

/// <summary>
/// メールボックスアイテム用MonoBehaviour
/// </summary>
public class MailboxItem : MonoBehaviour
{
	[SerializeField]
	private UISprite unreadSprite;

	[SerializeField]
	private UISprite alreadyReadSprite;

	[SerializeField]
	private UILabel titleLabel;

	[SerializeField]
	private UILabel sentAtLabel;

	[SerializeField]
	private UISprite itemExistSprite;

	[SerializeField]
	private UISprite itemNothingSprite;

	[SerializeField]
	private UISprite moneyExistSprite;

	[SerializeField]
	private UISprite moneyNothingSprite;

	[SerializeField]
	private UISprite crystalExistSprite;

	[SerializeField]
	private UISprite crystalNothingSprite;

	[SerializeField]
	private UISprite decoExistSprite;

	[SerializeField]
	private UISprite decoNothingSprite;

	private LetterModel mailboxModel;

	/// <summary>
	/// Set only through OnTapListener. OnTap invokes it without a null check, so it must be
	/// assigned before a row holding a model is tapped.
	/// </summary>
	private Action<LetterModel> onTapListener;

	/// <summary>
	/// タップ時リスナー
	/// </summary>
	public Action<LetterModel> OnTapListener {
		set {
			this.onTapListener = value;
		}
	}

	public void Initialize (LetterModel model)
	{
		this.mailboxModel = model;
		this.UpdateView ();
	}

	public void OnTap ()
	{
		if (this.mailboxModel != null) {
			this.onTapListener.Invoke (this.mailboxModel);
		}
		// The redraw follows the listener. In MailboxWindow the listener opens a MessageDialog,
		// which marks an unread letter read, so the row switches to the read sprite on the same
		// tap.
		this.UpdateView ();
	}

	private void UpdateView ()
	{
		this.titleLabel.text = this.mailboxModel.title;

		// Counts whole elapsed days, truncated. A letter sent 1 day 23 hours ago gives 1, shown as
		// "1日前". Anything under 24 hours gives 0. A sendAt later than now gives a negative count.
		// Both of these last cases show "今日".
		int sentDay = (GameTime.Now - this.mailboxModel.sendAt).Days;
		if (sentDay > 0) {
			this.sentAtLabel.text = string.Format ("{0}日前", sentDay);
		} else {
			this.sentAtLabel.text = "今日";
		}

		this.ActivePresent ();
	}

	private void ActivePresent ()
	{
		if (this.mailboxModel.read) {
			this.unreadSprite.gameObject.SetActive (false);
			this.alreadyReadSprite.gameObject.SetActive (true);
		} else {
			this.unreadSprite.gameObject.SetActive (true);
			this.alreadyReadSprite.gameObject.SetActive (false);
		}

		// Only null counts as absent; a non-null value, even zero, shows the exist sprite. The
		// same rule holds for money, crystal and decoration below.
		if (this.mailboxModel.mstItemId != null) {
			this.itemExistSprite.gameObject.SetActive (true);
			this.itemNothingSprite.gameObject.SetActive (false);
		} else {
			this.itemExistSprite.gameObject.SetActive (false);
			this.itemNothingSprite.gameObject.SetActive (true);
		}

		if (this.mailboxModel.money != null) {
			this.moneyExistSprite.gameObject.SetActive (true);
			this.moneyNothingSprite.gameObject.SetActive (false);
		} else {
			this.moneyExistSprite.gameObject.SetActive (false);
			this.moneyNothingSprite.gameObject.SetActive (true);
		}

		if (this.mailboxModel.crystal != null) {
			this.crystalExistSprite.gameObject.SetActive (true);
			this.crystalNothingSprite.gameObject.SetActive (false);
		} else {
			this.crystalExistSprite.gameObject.SetActive (false);
			this.crystalNothingSprite.gameObject.SetActive (true);
		}

		if (this.mailboxModel.mstDecorationFacilityId != null) {
			this.decoExistSprite.gameObject.SetActive (true);
			this.decoNothingSprite.gameObject.SetActive (false);
		} else {
			this.decoExistSprite.gameObject.SetActive (false);
			this.decoNothingSprite.gameObject.SetActive (true);
		}
	}
}
