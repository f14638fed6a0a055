/*
 * Fills a popularity summary for one user. The title is a localized format string with the
 * nickname inserted, and the friend, bookmark and visitor counts from user.popularity are shown as
 * plain numbers.
 */
using UnityEngine;

/// <summary>
/// 魅力度ウィンドウ
/// </summary>
public class PopularityWindow : WindowUI
{

	#region SerializeFields

	[SerializeField]
	private UILabel titleLabel;
	[SerializeField]
	private UILabel friendNumLabel;
	[SerializeField]
	private UILabel bookmarkNumLabel;
	[SerializeField]
	private UILabel visitorNumLabel;

	#endregion

	public void Initialize (UserModel user)
	{
		titleLabel.text = Localization.Format ("PopularityWindow.Title", user.nickname);
		friendNumLabel.text = user.popularity.friendCount.ToString ();
		bookmarkNumLabel.text = user.popularity.bookmarkedCount.ToString ();
		visitorNumLabel.text = user.popularity.visitorCount.ToString ();
	}
}
