/*
 * Shows a floating text label at a given NGUI position and plays a sound chosen by type. It closes
 * itself when its tween reports completion, invoking onFinishAnime first.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DropCharm : BaseUI
{
	const float epsilon = 3f;

	[SerializeField]
	UILabel label;

	[SerializeField]
	TweenPosition tweenPos;

	[SerializeField]
	List<AwakeSeType> seTypes = new List<AwakeSeType>();

	public Action<DropCharm> onFinishAnime;

	public void Initialize(string message, Vector3 nguiPos, int depth, SeType type = SeType.Normal)
	{
		label.text = message;
		this.BaseDepth = depth;

		Vector3 pos = nguiPos;
		UIRoot uiRoot = NGUITools.FindInParents<UIRoot>(gameObject);
		pos.x /= uiRoot.transform.lossyScale.x;
		pos.y /= uiRoot.transform.lossyScale.y;
		pos.z = 0f;

		transform.position = pos;

		// The tween's from and to are offsets added onto the computed position, so the animation
		// plays around this spot.
		tweenPos.from += pos;
		tweenPos.to   += pos;

		SingletonBehaviour<SoundManager>.Instance.PlaySound(seTypes.Find(s => s.type == type).seName);
	}

	public void OnFinishAnime()
	{
		if(onFinishAnime != null)
		{
			onFinishAnime(this);
		}

		Close();
	}
}
