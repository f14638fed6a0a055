// Stands in for Thread Ninja: CielaSpike's StartCoroutineAsync extension on MonoBehaviour. The coroutine
// runs as an ordinary coroutine on the frame loop; a yielded Ninja marker does not wait, the coroutine
// just goes on.
using System.Collections;
using UnityEngine;

namespace CielaSpike
{
	public static class ThreadNinjaMonoBehaviourExtensions
	{
		public static Coroutine StartCoroutineAsync(this MonoBehaviour behaviour, IEnumerator routine)
		{
			return behaviour.StartCoroutine(SkipNinjaMarkers(routine));
		}

		static IEnumerator SkipNinjaMarkers(IEnumerator routine)
		{
			while (routine.MoveNext()) {
				if (routine.Current == Ninja.JumpToUnity) {
					continue;
				}
				yield return routine.Current;
			}
		}
	}
}
