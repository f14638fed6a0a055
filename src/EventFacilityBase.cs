/*
 * Routes a tap on an event tile to one of three virtual hooks, chosen by where GameTime.Now falls
 * in the event's time window.
 */
using UnityEngine;

public abstract class EventFacilityBase : TileObject
{
	protected void CallOnSituation (bool isHome, GameTime startAt, GameTime endAt, GameTime displayUntil)
	{
		GameTime now = GameTime.Now;
		// The windows are half-open. With start 10, end 20 and display 30, now 15 runs the first
		// hook, 20 the second and 30 the third; before start nothing runs.
		if (startAt <= now && now < endAt) {
			OnTapAfterStartAt (isHome);
		} else if (endAt <= now && now < displayUntil) {
			OnTapInAfterEndAt (isHome);
		} else if (displayUntil <= now) {
			OnTapInAfterDisplayUntil (isHome);
		}
	}

	protected virtual void OnTapAfterStartAt (bool isHome)
	{
	}

	protected virtual void OnTapInAfterEndAt (bool isHome)
	{
	}

	protected virtual void OnTapInAfterDisplayUntil (bool isHome)
	{
	}

	protected void ShowEventEndFieldMessage (string message)
	{
		SingletonBehaviour<FieldMessageNoticer>.Instance.NoticeMessage (message,
			GetCenterPoint (),
			2,
			SeType.Normal);
	}
}
