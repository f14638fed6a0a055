/*
 * Event for a rank-up: it plays the rank-up cutin with the old and new ranks and waits for it to
 * finish. SetParameters must be called before Flow.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// ランクアップイベント
/// </summary>
public class EventRankUp : EventBase
{
	int oldRank;
	int newRank;
	
	public void SetParameters(int oldRank, int newRank)
	{
		this.oldRank = oldRank;
		this.newRank = newRank;
	}
	
	protected override IEnumerator Flow()
	{
		yield return this.PlayRankUpCutin();
	}
	
	/// <summary>
	/// Presents CutinRankUp and waits until its onFinish callback runs.
	/// </summary>
	IEnumerator PlayRankUpCutin()
	{
		bool finish = false;
		CutinRankUpWindow cutin = SingletonBehaviour<UIManager>.Instance.PresentUI<CutinRankUpWindow>("CutinRankUp");
		cutin.Initialize(this.oldRank, this.newRank);
		cutin.onFinish = () => 
		{
			finish = true;
		};
		
		while(!finish)
		{
			yield return null;
		}
	}
}
