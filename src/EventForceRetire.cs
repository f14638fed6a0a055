/*
 * Event for a household member leaving: it plays the retire sequence, then a supplemental
 * tutorial. Each step polls a local flag set by its callback, so the tutorial starts only after
 * the rank points are granted.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 無家の人がひとり家を去るイベント
/// </summary>
public class EventForceRetire : EventBase
{
	AvatarModel retireAvatar;
	
	public void SetParameters(AvatarModel avatar)
	{
		this.retireAvatar = avatar;
	}
	
	protected override IEnumerator Flow()
	{
		yield return this.PlayForceRetireCutin();
		yield return this.SupplementTutorialForceRetire();
	}
	
	/// <summary>
	/// AvatarManager.Retire plays the sequence first. The model-side Retire then reports its
	/// result, and the increaseRankPoint from that result is granted before the wait ends. No
	/// failure callback is passed, so the wait ends only on success.
	/// </summary>
	IEnumerator PlayForceRetireCutin()
	{
		bool finish = false;
		SingletonBehaviour<AvatarManager>.Instance.Retire(this.retireAvatar, true, (bool working) => 
		{
			this.retireAvatar.Retire((CalculatedModel model) => {
				IngameController.Instance.IncreaseRankPoint(model.increaseRankPoint, UnityEngine.Vector3.zero, IconLauncher.IconType.Homing);
				finish = true;
			}, null);
		});
		
		while(!finish)
		{
			yield return null;
		}
	}

	/// <summary>
	/// Inserts the AvatarRetire supplemental tutorial and waits until its completion callback runs.
	/// </summary>
	IEnumerator SupplementTutorialForceRetire()
	{
		bool finish = false;
		SingletonBehaviour<TutorialManager>.Instance.InsertSupplementTutorialBeforeTask(SupplementalTutorialModel.Categories.AvatarRetire, () => 
		{
			finish = true;
		}, true);

		while(!finish)
		{
			yield return null;
		}
	}
}
