/*
 * Ranking board tile that shows a new-ranking effect at home when the user's settings flag one. A
 * tap opens one cached RankingWindow, fed with two RankingData objects kept for the board's
 * lifetime.
 */
using UnityEngine;

public class RankingBoard : TileObject
{
	private RankingWindow window;
	[SerializeField] private GameObject newRankingEffect;
	[SerializeField] private Animator newRankingEffectAnimator;
	public string tapSe = string.Empty;
	private RankingData globalRankingData = new RankingData ();
	private RankingData friendRankingData = new RankingData ();

	public override void Start ()
	{
		base.Start ();
		bool existNewRanking = IngameController.IsHome && SingletonBehaviour<GameController>.Instance.User.settings.existNewRanking;
		newRankingEffect.SetActive (existNewRanking);
		newRankingEffectAnimator.SetBool ("existNewRanking", existNewRanking);
	}

	public override void OnTap (bool isHome)
	{
		if (tapSe != string.Empty) {
			SingletonBehaviour<SoundManager>.Instance.PlaySound (tapSe);
		}
		base.OnTap (isHome);

		if (window == null) {
			window = SingletonBehaviour<UIManager>.Instance.PresentUI<RankingWindow> ("RankingWindow");
			window.Initialize (globalRankingData, friendRankingData);
			// Opening the window clears the user's new-ranking flag and hides the effect, so the
			// effect stays off until the flag is set again.
			SingletonBehaviour<GameController>.Instance.User.settings.existNewRanking = false;
			newRankingEffect.SetActive (false);
		}
	}
}
