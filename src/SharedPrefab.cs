using System;
using UnityEngine;

/// <summary>
/// Prefabs shared across the game (effects, the loading icon, the image loader), looked up by
/// name. GameController instantiates it as a child of itself, so it lives as long as the game.
/// </summary>
public class SharedPrefab : SingletonBehaviour<SharedPrefab>
{
	[SerializeField]
	private GameObject[] prefabs;

	/// <summary>
	/// The first prefab named name. A name with no prefab gives the placeholder of that name.
	/// </summary>
	public GameObject Find(string name)
	{
		GameObject found = (prefabs != null) ? Array.Find(prefabs, (GameObject p) => p != null && p.name == name) : null;
		if (found == null)
		{
			found = Placeholder.Asset(name);
		}
		return found;
	}
}
