/*
 * Floating text anchored to a 3D world point. Initialize projects the point through the main
 * camera to the screen and back through the UI camera, plays a typed sound and offsets its tween;
 * OnFinishAnime notifies, then closes. AwakeSeType maps each sound type to a sound name set in the
 * inspector. Equals lets a caller find a live message with the same text near the same point.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class AwakeSeType
{
	public SeType   type;
	public string   seName;
}

public class FieldMessage : BaseUI
{
	const float epsilon = 3f;

	[SerializeField]
	UILabel label;

	[SerializeField]
	TweenPosition tweenPos;

	string  message;
	Vector3 worldPos;

	[SerializeField]
	List<AwakeSeType> seTypes = new List<AwakeSeType>();

	public Action<FieldMessage> onFinishAnime;

	public void Initialize(string message, Vector3 worldPos, int depth, GameObject uiRoot, SeType type = SeType.Normal)
	{
		this.message = message;
		this.worldPos = worldPos;

		label.text = message;
		BaseDepth = depth;

		Vector3 pos = Camera.main.WorldToScreenPoint(worldPos);

		pos = SingletonBehaviour<UIManager>.Instance.Camera.ScreenToWorldPoint(pos);
		pos.x /= uiRoot.transform.lossyScale.x;
		pos.y /= uiRoot.transform.lossyScale.y;
		pos.z = 0f;

		transform.position = pos;

		tweenPos.from += pos;
		tweenPos.to   += pos;

		SingletonBehaviour<SoundManager>.Instance.PlaySound(seTypes.Find(s => s.type == type).seName);
	}

	public void OnFinishAnime()
	{
        if (onFinishAnime != null)
        {
            onFinishAnime(this);
        }

		Close();
	}

	public bool Equals(string msg, Vector3 pos)
	{
		if(message != msg) return false;
		// Points within 3 world units count as the same spot; for example, points 2 units apart
		// match, but points 4 units apart do not.
		if((worldPos - pos).magnitude > epsilon) return false;
		return true;
	}
}
