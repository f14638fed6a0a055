/*
 * Detects horizontal flicks from NGUI press and drag events and sends OnFlick with a direction to
 * delegateObject.
 */
using UnityEngine;

public class UIFlick : MonoBehaviour
{
	public float threshold = 400f;

	public GameObject delegateObject;

	float startTime;
	Vector2 delta;

	public enum Direction
	{
		Left,
		Right,
	}

	void OnPress(bool isDown)
	{
		if(isDown)
		{
			startTime = Time.time;
			delta = Vector2.zero;
			return;
		}
		
		float elapsedTime = Time.time - startTime;
		// Speed is total drag distance divided by press time. For example, 100 units in 0.2 s
		// gives 500, which is above the default threshold of 400.
		if((delta.magnitude / elapsedTime) > threshold)
		{
			Flicked(delta.x < 0f); // deltaのx軸が0より小さいなら左
		}
	}

	void OnDrag(Vector2 delta)
	{
		this.delta += delta;
	}

	void Flicked(bool direction)
	{
        if(delegateObject == null) return;

		if(direction)
		{
			delegateObject.SendMessage("OnFlick", Direction.Left);
		}
		else
		{
			delegateObject.SendMessage("OnFlick", Direction.Right);
		}
	}

}
