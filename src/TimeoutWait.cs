using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Waits on owner until condition holds, for at most timeoutSeconds of real time. Yield on
/// coroutine. Past the limit it throws a network-timeout error (ErrorHandlingCode.NetWorkTimeout,
/// in the form GameController.OnClientError reads), which ends the wait without going on.
/// </summary>
public class TimeoutWait
{
	public readonly Coroutine coroutine;

	public TimeoutWait(MonoBehaviour owner, Func<bool> condition, float timeoutSeconds)
	{
		coroutine = owner.StartCoroutine(Wait(condition, timeoutSeconds));
	}

	private IEnumerator Wait(Func<bool> condition, float timeoutSeconds)
	{
		float limit = Time.realtimeSinceStartup + timeoutSeconds;
		while (!condition())
		{
			if (Time.realtimeSinceStartup > limit)
			{
				string message = "no answer within " + timeoutSeconds + " seconds";
				throw new TimeoutException(new ErrorHandlingObject(ErrorHandlingCode.NetWorkTimeout, message).ToErrorCodeJsonString());
			}
			yield return null;
		}
	}
}
