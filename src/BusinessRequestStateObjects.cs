using System;
using UnityEngine;

[Serializable]
public struct BusinessRequestStateObjects
{
	public GameObject stateObject;

	public Prefab swiftObject;

	public Prefab fineObject;

	public Prefab normalObject;

	public Prefab troubleObject;

	public Prefab deathMarchObject;

	public int depth;

	private BusinessStateLabel label;

	private BusinessRequestModel.State? currentState;

	public void UpdateState(BusinessRequestModel request, bool animation)
	{
		BusinessRequestModel.State currentState = request.currentState;
		BusinessRequestModel.State? currentState2 = this.currentState;
		// The same state as last time rebuilds nothing, which makes the per-frame call cheap.
		if (currentState2.GetValueOrDefault() == currentState && currentState2.HasValue)
		{
			return;
		}
		// The old label is destroyed first, so at most one state label is under stateObject.
		if ((UnityEngine.Object)label != (UnityEngine.Object)null)
		{
			UnityEngine.Object.Destroy(label.gameObject);
			label = null;
		}
		GameObject gameObject = null;
		switch (currentState)
		{
		case BusinessRequestModel.State.Swift:
			gameObject = Util.InstantiateTo(stateObject, swiftObject);
			break;
		case BusinessRequestModel.State.Fine:
			gameObject = Util.InstantiateTo(stateObject, fineObject);
			break;
		case BusinessRequestModel.State.Normal:
			gameObject = Util.InstantiateTo(stateObject, normalObject);
			break;
		case BusinessRequestModel.State.Trouble:
			gameObject = Util.InstantiateTo(stateObject, troubleObject);
			break;
		case BusinessRequestModel.State.DeathMarch:
			gameObject = Util.InstantiateTo(stateObject, deathMarchObject);
			break;
		}
		// A state with no prefab leaves no label but is still recorded, so it is not retried each
		// frame.
		if ((UnityEngine.Object)gameObject != (UnityEngine.Object)null)
		{
			gameObject.name = "CurrentState";
			gameObject.SetActive(value: true);
			label = gameObject.GetComponent<BusinessStateLabel>();
			label.SetDepth(depth);
			if (animation)
			{
				UpdateAnimation(request);
			}
		}
		this.currentState = currentState;
	}

	private void UpdateAnimation(BusinessRequestModel request)
	{
		// Recording the request makes it blink only until the next check after a change.
		if (BusinessStorage.IsUpdated(request))
		{
			BusinessStorage.Record(request);
			label.Blink(true);
		}
		else
		{
			label.Blink(false);
		}
	}
}
