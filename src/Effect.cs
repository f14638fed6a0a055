using System.Collections;
using UnityEngine;

/// <summary>
/// A one-shot effect played on the object it is attached to, e.g. a sparkle over a label whose
/// number has just grown. Show makes a copy of the effect under this object and removes it once
/// the effect has played.
/// </summary>
public class Effect : MonoBehaviour
{
	[SerializeField]
	private Prefab effectPrefab;

	/// <summary>
	/// Seconds the effect is shown.
	/// </summary>
	[SerializeField]
	private float duration = 1f;

	public void Show()
	{
		if ((GameObject)effectPrefab == null)
		{
			return;
		}
		GameObject effect = Util.InstantiateTo(gameObject, effectPrefab);
		StartCoroutine(RemoveAfterPlay(effect));
	}

	private IEnumerator RemoveAfterPlay(GameObject effect)
	{
		yield return new WaitForSeconds(duration);
		if (effect != null)
		{
			Destroy(effect);
		}
	}
}
