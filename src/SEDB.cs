/*
 * Sound-effect clip list that can be replaced as a whole and searched by clip name; the search
 * returns null when nothing matches.
 */
using System;
using UnityEngine;

public class SEDB : ScriptableObject
{
	public AudioClip[] ses;
	
	public void ResetAudioClip(AudioClip[] newSes) {
		ses = null;
		ses = newSes;
	}

	public AudioClip FindByClip(string clipName)
	{
		return Array.Find(ses, (AudioClip c) => c.name == clipName);
	}
}
