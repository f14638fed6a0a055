/*
 * Event that shows the neighbours' greeting window for one avatar. SetParameters must supply the
 * NPC list before Flow runs. Flow reorders that list and then waits until the window disappears.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 近所の人のアバターがこんにちわに来るイベント
/// </summary>
public class EventBringFriend : EventBase
{
	AvatarModel forAvatar;
	List<NpcAvatarModel> npcAvatars;
	
	public void SetParameters(AvatarModel avatarModel, List<NpcAvatarModel> npcAvatars)
	{
		this.npcAvatars = npcAvatars;
		this.forAvatar = avatarModel;
	}
	
	protected override IEnumerator Flow()
	{
		yield return this.PlayBringFriend();
	}
	
	IEnumerator PlayBringFriend()
	{
		bool finish = false;
		
		this.SortNpcAvatars();
		
		BringFriendWindow window = SingletonBehaviour<UIManager>.Instance.PresentUI<BringFriendWindow>("BringFriendWindow");
		window.OnDisappeared = () => 
		{
			finish = true;
		};
		window.Initialize(this.forAvatar, this.npcAvatars.ToArray());

		while(!finish)
		{
			yield return null;
		}
	}

	/// <summary>
	/// Puts newcomers first in their original order, then the rest sorted by name. For example
	/// [C(new), A, B(new), D] gives newcomers [C, B] and a sorted list [A, B, C, D]; removing the
	/// newcomers leaves [A, D], so the result is [C, B, A, D].
	/// </summary>
	void SortNpcAvatars()
	{
		List<NpcAvatarModel> newAvatars = this.npcAvatars.FindAll((NpcAvatarModel f) => f.IsNewComer);
		this.npcAvatars.Sort((NpcAvatarModel a, NpcAvatarModel b) => 
			string.Compare(a.name, b.name));

		for(int i = 0; i < newAvatars.Count; ++i)
		{
			this.npcAvatars.Remove(newAvatars[i]);
		}

		newAvatars.AddRange(this.npcAvatars);

		this.npcAvatars = newAvatars;
	}
}
