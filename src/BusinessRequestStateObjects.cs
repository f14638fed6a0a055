/*
 * Swaps the state label shown on a request item. UpdateState compares the request's current state
 * with the last one shown, destroys the old label, instantiates the prefab for the new state under
 * stateObject and sets its depth. Because this is a struct, label and currentState persist only
 * when UpdateState is called on the stored field, as BusinessRequestItem does, not on a copy.
 */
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
		BusinessRequestModel.State newState = request.currentState;
		// currentState is null on the first call, so the first call always builds a label.
		if (this.currentState == newState)
		{
			return;
		}
		if (label != null)
		{
			UnityEngine.Object.Destroy(label.gameObject);
			label = null;
		}
		GameObject stateLabelObject = null;
		switch (newState)
		{
		case BusinessRequestModel.State.Swift:
			stateLabelObject = Util.InstantiateTo(stateObject, swiftObject);
			break;
		case BusinessRequestModel.State.Fine:
			stateLabelObject = Util.InstantiateTo(stateObject, fineObject);
			break;
		case BusinessRequestModel.State.Normal:
			stateLabelObject = Util.InstantiateTo(stateObject, normalObject);
			break;
		case BusinessRequestModel.State.Trouble:
			stateLabelObject = Util.InstantiateTo(stateObject, troubleObject);
			break;
		case BusinessRequestModel.State.DeathMarch:
			stateLabelObject = Util.InstantiateTo(stateObject, deathMarchObject);
			break;
		}
		// A state without a case leaves no label but is still recorded, so later calls do nothing
		// until the state changes.
		if (stateLabelObject != null)
		{
			stateLabelObject.name = "CurrentState";
			stateLabelObject.SetActive(value: true);
			label = stateLabelObject.GetComponent<BusinessStateLabel>();
			label.SetDepth(depth);
			if (animation)
			{
				UpdateAnimation(request);
			}
		}
		this.currentState = newState;
	}

	private void UpdateAnimation(BusinessRequestModel request)
	{
		// When storage reports the request as updated, the label blinks and the request is
		// recorded; otherwise blinking is turned off.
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
