/*
 * Tutorial windows play their open sound immediately through the sound manager.
 */
using UnityEngine;

public class TutorialBaseWindow : WindowUI
{
	protected override void PlayOpenSound()
	{
		SingletonBehaviour<SoundManager>.Instance.PlaySoundImmediate(base.openSe, 1f, 1f);
	}
}
