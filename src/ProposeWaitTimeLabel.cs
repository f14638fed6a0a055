/*
 * Writes the remaining wait for the partner's reply, computed once as endAt minus the current game
 * time; the label does not update afterwards.
 */
using UnityEngine;

public class ProposeWaitTimeLabel : MonoBehaviour
{
	#region SerializeFields

	[SerializeField]
	UILabel label;

	#endregion

	#region Public Methods

	public void Initialize (string endAt)
	{
		string time = string.Empty;
		System.TimeSpan ts = GameTime.Parse (endAt) - GameTime.Now;

		// Whole minutes are split into days, hours and minutes. For example, 1565 minutes gives 26
		// hours, which becomes 1 day and 2 hours with 5 minutes, and the label shows only 1日
		// because days take precedence.
		int min = (int)ts.TotalMinutes;
		int hour = min / 60;
		min = min % 60;

		int day = hour / 24;
		hour = hour % 24;

		if (day > 0) {
			time = day + "日";
		} else if (hour > 0) {
			time += hour + "時間";
			time += min + "分";
		} else {
			// Less than a minute but still positive rounds up to 1分; an end time already past
			// leaves min at zero or below.
			if (min <= 0 && ts.Seconds > 0) {
				min = 1;
			}
			time += min + "分";
		}

		label.text = "相手の返答待ち 残り" + time;
	}

	#endregion
}
