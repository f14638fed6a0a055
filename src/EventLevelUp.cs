/*
 * Event for a player level-up: it records a tracking event for certain milestone levels, then
 * plays the level-up cutin with the old and new levels. SetParameters must be called before Flow.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// レベルアップイベント
/// </summary>
public class EventLevelUp : EventBase
{
	int oldLevel;
	int newLevel;
	
	public void SetParameters(int oldLevel, int newLevel)
	{
		this.oldLevel = oldLevel;
		this.newLevel = newLevel;
	}
	
	protected override IEnumerator Flow()
	{
		// Matches only exact milestone values of newLevel, so a jump from level 4 to 6 records
		// nothing for level 5. Other levels go straight to the cutin.
		switch(newLevel) {
		case 5:
			AdjustHelper.TrackEvent(NativeConfig.Adjust.CVPOINT_ID_LV5);
			break;
		case 9:
			AdjustHelper.TrackEvent(NativeConfig.Adjust.CVPOINT_ID_LV9);
			break;
		case 10:
			AdjustHelper.TrackEvent(NativeConfig.Adjust.CVPOINT_ID_LV10);
			break;
		case 20:
			AdjustHelper.TrackEvent(NativeConfig.Adjust.CVPOINT_ID_LV20);
			break;
		case 30:
			AdjustHelper.TrackEvent(NativeConfig.Adjust.CVPOINT_ID_LV30);
			break;
		case 40:
			AdjustHelper.TrackEvent(NativeConfig.Adjust.CVPOINT_ID_LV40);
			break;
		case 50:
			AdjustHelper.TrackEvent(NativeConfig.Adjust.CVPOINT_ID_LV50);
			break;
		}
		yield return this.PlayLevelUpCutin();
	}
	
	/// <summary>
	/// Presents the CutinLevelUp window and waits until its onFinish callback runs.
	/// </summary>
	IEnumerator PlayLevelUpCutin()
	{
		bool finish = false;
		CutinLevelUpWindow cutin = SingletonBehaviour<UIManager>.Instance.PresentUI<CutinLevelUpWindow>("CutinLevelUp");
		cutin.Initialize(this.oldLevel, this.newLevel);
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
