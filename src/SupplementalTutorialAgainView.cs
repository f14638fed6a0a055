/*
 * Lists one replay button for each supplemental tutorial stored on the user. While the view is
 * open it swaps the butler's speech text, and it restores the menu text when going back.
 */
using UnityEngine;

public class SupplementalTutorialAgainView : BaseUI
{
	#region UI parts
	[SerializeField]
	private UIGrid grid;
	[SerializeField]
	private Prefab againButton;
	[SerializeField]
	private UIScrollView scrollView;
	#endregion
	UILabel butlerSpeechLebel;

	/// <summary>
	/// 再生可能となっているチュートリアルを表示
	/// </summary>
	/// <param name="speechLebel">執事の吹き出しラベル</param>
	public void Initialize(UILabel speechLebel)
	{
		foreach (SupplementalTutorialModel model in IngameController.Instance.User.supplementalTutorials)
		{
			GameObject buttonGe = Util.InstantiateTo(grid.gameObject, againButton);
			var window = buttonGe.GetComponent<SupplementalTutorialAgainButton>();
			// Objects are named by category value; for example, category 7 becomes item007.
			buttonGe.name = string.Format("item{0:000}", (int)model.category);
			window.Initialize(model);
		}
		grid.Reposition();
		scrollView.ResetPosition();
		butlerSpeechLebel = speechLebel;
		// A null label skips the text swap. Collaborations use their own tutorialMessage instead
		// of the default text.
		if (butlerSpeechLebel != null)
		{
			var IsCollabo = Evt.Instance.IsCollaboration;
			butlerSpeechLebel.text = !IsCollabo ? Localization.Get("ButlerMenu.SupplementalTutorialAgain.Message") : Evt.Instance.evtCollaboration.tutorialMessage;
		}
	}
		
	/// <summary>
	/// 戻るボタンが押された時の処理
	/// </summary>
	public void OnBackButton()
	{
		if (butlerSpeechLebel != null)
		{
			var IsCollabo = Evt.Instance.IsCollaboration;
			butlerSpeechLebel.text = !IsCollabo ? Localization.Get("ButlerMenu.TopButler.Message") : Evt.Instance.evtCollaboration.menuMessage;		
		}
		// Back(true) pops this view from the navigation that pushed it.
		if (navigation != null)
		{
			navigation.Back(true);
		}
	}
}
