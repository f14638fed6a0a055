using System;
using UnityEngine;

/// <summary>
/// A prefab reference as a scene or prefab serializes it. It stands for its GameObject wherever one
/// is expected (Instantiate, Util.InstantiateTo, UIManager.GenerateUI). With no asset assigned it
/// gives the placeholder of the name it carries, or with no name a blank placeholder of its own.
/// </summary>
[Serializable]
public class Prefab
{
	//======================================================================
	// Field
	//======================================================================
	[SerializeField]
	private GameObject prefab;

	[SerializeField]
	private string name;

	//======================================================================
	// Constructor
	//======================================================================
	public Prefab()
	{
	}

	public Prefab(GameObject prefab)
	{
		this.prefab = prefab;
	}

	//======================================================================
	// Property
	//======================================================================
	public GameObject gameObject
	{
		get
		{
			if (prefab == null)
			{
				prefab = string.IsNullOrEmpty(name) ? Placeholder.New("Prefab") : Placeholder.Asset(name);
			}
			return prefab;
		}
	}

	//======================================================================
	// Conversion
	//======================================================================
	public static implicit operator GameObject(Prefab prefab)
	{
		return ((object)prefab != null) ? prefab.gameObject : null;
	}

	public static implicit operator Prefab(GameObject gameObject)
	{
		return new Prefab(gameObject);
	}
}
