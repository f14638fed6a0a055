/*
 * Message plate that follows a target's transform at an offset, labelled with the given name plus
 * a suffix, and exposes a collect effect prefab.
 */
using UnityEngine;

/// <summary>
/// きこり用のプレートクラス
/// </summary>
public class FellerNamePlate : MessagePlate {

	[SerializeField]
	private Prefab collectEffect;

	public Prefab CollectEffect {
		get { return collectEffect; }
	}

	public void Initialize(GameObject target, Vector3 offset, string name) {
		base.Initialize(target.transform, offset);
		label.text = name + "家";
	}
}
