/*
 * Plays the optional tap sound, runs the base tap handling and opens one cached EventBoardWindow,
 * whether or not the player is at home.
 */
using UnityEngine;

public class EventBoard : TileObject
{
	private EventBoardWindow window;
	public string tapSE;

	public override void OnTap (bool isHome)
	{
		if (tapSE.Length != 0) {
			SingletonBehaviour<SoundManager>.Instance.PlaySound (tapSE);
		}
		base.OnTap (isHome);
		if (window == null) {
			window = SingletonBehaviour<UIManager>.Instance.PresentUI<EventBoardWindow> ("EventBoardWindow");
		}
	}
}
