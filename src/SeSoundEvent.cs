/*
 * Plays sound effects through SoundManager from a list edited in the Inspector. An effect is
 * looked up either by its own name or by a tag that maps to it.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SeEmit
{
	public string tag;
	public string se;
}


public class SeSoundEvent : MonoBehaviour
{

	#region SerializeField

	[SerializeField]
	private List<SeEmit> infoList = new List<SeEmit> ();

	#endregion

	#region Public Methods

	public void Emit (string name)
	{
		// Emit matches on the se field, so the name given is the sound itself, while EmitWithTag
		// maps a tag to its se. In both, the first matching entry wins.
		var info = infoList.Find ((SeEmit seInfo) => seInfo.se == name);
		SingletonBehaviour<SoundManager>.Instance.PlaySound (info.se);
	}

	public void EmitWithTag (string tag)
	{
		var info = infoList.Find ((SeEmit seInfo) => seInfo.tag == tag);
		SingletonBehaviour<SoundManager>.Instance.PlaySound (info.se);
	}

	#endregion
}
