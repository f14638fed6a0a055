/*
 * Debounces slot requests per path. Each Enqueue on a path adds its fields and callback to one
 * shared form and restarts that path's timer. Once a path has had no new enqueue for waitTime
 * seconds, Update sends the merged form and all callbacks together through
 * FacilitySlotModel.RequestFromQue and drops the entry. The component enables itself on enqueue
 * and disables itself when nothing is pending.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class SlotRequestQue : MonoBehaviour
{
	/// <summary>
	/// Quiet period in seconds of Time.time before a path's merged request is sent.
	/// </summary>
	[SerializeField] float waitTime = 0.5f;
	private Dictionary<string, RequestParam> requestParams = new Dictionary<string, RequestParam>();
	private List<string> requestedPath = new List<string>();

	private class RequestParam
	{
		public float startTime;
		public WWWForm param;
		public List<Action> onSuccessList;
	}

	void Update ()
	{
		// Disabling stops Update from running until Enqueue enables the component again.
		if (RequestCount == 0)
		{
			this.enabled = false;
			return;
		}
		float time = Time.time;
		CheckRequestQue(time);
	}

	public void Enqueue(string requestPath, Dictionary<string, int> fields, Action onSuccess)
	{
		float time = Time.time;
		AddRequestParam(requestPath);
		RequestParam request = requestParams[requestPath];
		// Resetting startTime on every enqueue means a steady stream of calls on one path keeps
		// delaying its send.
		request.startTime = time;
        request.onSuccessList.Add(onSuccess);
		foreach (var field in fields)
		{
			request.param.AddField(field.Key, field.Value);
		}

		this.enabled = true;
	}


	public int RequestCount { get { return requestParams.Count; } }

	void AddRequestParam(string requestPath)
	{
		if (requestParams.ContainsKey(requestPath))
		{
			return;
		}

		RequestParam request = new RequestParam()
		{
			param = new WWWForm(),
            onSuccessList = new List<Action>(),
		};

		requestParams.Add(requestPath, request);
	}

	/// <summary>
	/// Sent paths are removed only after the loop, because removing from the dictionary while
	/// iterating it would throw.
	/// </summary>
	void CheckRequestQue(float time)
	{
		foreach (var request in requestParams)
		{
			string requestPath = request.Key;
			RequestParam param = request.Value;

			if (time - param.startTime >= waitTime)
			{
				RequestAPI(request);
				requestedPath.Add(requestPath);
			}
		}

		foreach (var removeTarget in requestedPath)
		{
			Remove(removeTarget);
		}
		requestedPath.Clear();
	}

	void RequestAPI(KeyValuePair<string, RequestParam> request)
	{
		string path = request.Key;
		var param = request.Value.param;
		List<Action> onSuccessList = request.Value.onSuccessList;

        FacilitySlotModel.RequestFromQue(path, param, onSuccessList);
	}

	void Remove(string requestPath)
	{
		requestParams.Remove(requestPath);
	}

	void Clear()
	{
		requestParams.Clear();
	}
}
