/*
 * Event that plays the adopted-child sequence for the avatar passed to SetParameters, which must
 * be called before Flow runs.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 養子が迎え入れられた時のイベントクラス.
/// </summary>
public class EventAdoptedChild : EventBase
{
	AvatarModel adoptedAvatar;
	
	public void SetParameters(AvatarModel avatar)
	{
		this.adoptedAvatar = avatar;
	}
	
	protected override IEnumerator Flow()
	{
		yield return this.PlayAdoptedChildCutin();
	}
	
	/// <summary>
	/// Hands the avatar to AvatarManager.AdoptedChild and polls once per frame until its completion
	/// callback sets the flag.
	/// </summary>
	IEnumerator PlayAdoptedChildCutin()
	{
		bool finish = false;
		SingletonBehaviour<AvatarManager>.Instance.AdoptedChild(this.adoptedAvatar, () => 
		{
			finish = true;
		});
		
		while(!finish)
		{
			yield return null;
		}
	}
}
