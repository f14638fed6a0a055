/*
 * Spawns field messages and tracks the live ones in a list. A repeat of the same text near the
 * same world point then replaces the old message instead of stacking on it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FieldMessageNoticer : SingletonBehaviour<FieldMessageNoticer>
{
	[SerializeField]
	GameObject uiRoot;

	[SerializeField]
	GameObject prefab;

	List<FieldMessage> msgList = new List<FieldMessage>();

	public void NoticeMessage(string message, Vector3 worldPos, int depth = 2, SeType type = SeType.Normal)
	{
		FieldMessage msg = msgList.Find(m => m.Equals(message, worldPos));
		if(msg != null)
		{
			msgList.Remove(msg);
			msg.Close();
		}

		FieldMessage fieldMsg = SingletonBehaviour<UIManager>.Instance.GenerateUI<FieldMessage>(prefab);
		fieldMsg.Initialize(message, worldPos, depth, uiRoot, type);
		fieldMsg.onFinishAnime = OnFinishAnime;
		msgList.Add(fieldMsg);
	}

	void OnFinishAnime(FieldMessage msg)
	{
		// Called when a message's animation ends, so the list holds only messages still on screen.
		msgList.Remove(msg);
	}

}
