/*
 * Lists letters newest first in a grid, rebuilding every row from letterList each time the view
 * updates. Tapping a row opens a MessageDialog for that letter and notifies the read listener. The
 * tap also registers a delete callback that removes the letter and rebuilds the list. An empty
 * list shows the no-mail label instead of rows.
 */
using System;
using System.Collections.Generic;

public class MailboxWindow : WindowUI
{
	[UnityEngine.SerializeField]
	private UIGrid grid;
	
	[UnityEngine.SerializeField]
	private Prefab mailboxItemPrefab;

	[UnityEngine.SerializeField]
	private UILabel nothingMailMessageLabel;

	private List<LetterModel> letterList = new List<LetterModel>();

	private Action onReadLisner;

	/// <summary>
	/// 既読リスナー
	/// </summary>
	public Action OnReadListener {
		set {
			this.onReadLisner = value;
		}
	}

	public void Initialize (LetterModel[] models)
	{
		// Copies the array into a new list, so later removals leave the caller's array unchanged.
		this.letterList = new List<LetterModel> (models);
		this.UpdateView (); 
	}

	private void UpdateView ()
	{
		Util.DeleteAllChildren (this.grid.transform);
		if (this.letterList.Count > 0) {
			// Compares b to a, which sorts in descending order of sendAt so the newest letter
			// comes first.
			this.letterList.Sort ((a, b) => {
				return b.sendAt.CompareTo (a.sendAt);
			});
			this.nothingMailMessageLabel.gameObject.SetActive (false);
			foreach (LetterModel model in this.letterList) {

				UnityEngine.GameObject mailboxItemObj = Util.InstantiateTo (this.grid.gameObject, this.mailboxItemPrefab);
				MailboxItem item = mailboxItemObj.GetComponent<MailboxItem> ();
				item.gameObject.name = model.sendAt.ToString ();
				//イベント登録
				item.OnTapListener = this.OnMailTap;

				item.Initialize (model);
			}
			this.grid.repositionNow = true;
			this.grid.Reposition ();
		} else {
			this.nothingMailMessageLabel.gameObject.SetActive (true);
		}
	}
	/// <summary>
	/// メールをタップしたときのイベント
	/// </summary>
	/// <param name="model">Model.</param>
	private void OnMailTap (LetterModel model)
	{
		MessageDialog dialog = SingletonBehaviour<UIManager>.Instance.PresentUI<MessageDialog> ("MessageDialog");
		dialog.Initialize (model);
		// Fires on every tap, including taps on letters already read. It runs after
		// dialog.Initialize has marked an unread letter read.
		if (this.onReadLisner != null) {
			this.onReadLisner.Invoke ();
		}

		// Deleting rebuilds the whole grid from the shortened list; if it becomes empty, the
		// no-mail label appears.
		dialog.OnDeleteListener = delegate {
			this.letterList.Remove (model);
			this.UpdateView ();
		};
	}
}
