using UnityEngine;

/// <summary>
/// The tips shown while loading, as localization keys.
/// </summary>
public class TipsData : MonoBehaviour
{
	[SerializeField]
	private string[] keys;

	/// <summary>
	/// The text of a tip picked at random, or "" when there are none.
	/// </summary>
	public string GetRandom()
	{
		if (keys == null || keys.Length == 0)
		{
			return string.Empty;
		}
		return Localization.Get(keys[Random.Range(0, keys.Length)]);
	}
}
