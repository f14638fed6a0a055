/*
 * Shows the current collaboration event's title and its start and end as month/day, and opens the
 * event's help page. Nothing is filled in when no collaboration is running.
 */
using UnityEngine;

public class ButlerEventView : MonoBehaviour {

	#region constants

    const int TextLineMax = 10;
    #endregion

    [SerializeField]
	private UILabel eventNameLabel;
	[SerializeField]
	private UILabel eventPeriodLabel;

	[SerializeField]
	private UITable table;

	EvtCollaboration collaboration;

	/// <summary>
	/// イベント期間、名前の表示
	/// </summary>
	public void Initialize()
	{
		if(Evt.Instance.IsCollaboration == true)
		{
			collaboration = EvtCollaboration.Current;

			// 文字数が少ない場合はラベルのサイズを自由に変更
			if (collaboration.title.Length <= TextLineMax) {
				eventNameLabel.overflowMethod = UILabel.Overflow.ResizeFreely;
			}

			eventNameLabel.text = collaboration.title;
			eventPeriodLabel.text = string.Format(Localization.Get("ButlerMenuWindow.ButlerEventView.EventPeriod"), collaboration.startAt.ToString("M/d"), collaboration.endAt.ToString("M/d"));

			// The label sizes just changed, so the table is laid out again.
			table.Reposition ();
		}
	}

	public void OnGoToHelpButton()
	{
		string url = string.Empty;

		if(Evt.Instance.IsCollaboration == true && collaboration != null)
		{
			url = collaboration.webUrl;
		}

		if(url != string.Empty)
		{
			Application.OpenURL(url);
		}
	}
}
