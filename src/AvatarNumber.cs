/*
 * Shows a description object only while this object is pressed; it starts hidden and hides again
 * on release or once a drag begins.
 */
using UnityEngine;

/// <summary>
/// アイドルアバター番号
/// </summary>
public class AvatarNumber : MonoBehaviour {

	[SerializeField]
	private GameObject descriptionObj;

	// Use this for initialization
	void Start() {
		descriptionObj.SetActive(false);
	}

	void OnPress(bool isOver) {
		if (isOver) {
			descriptionObj.SetActive(true);
		}
		else {
			descriptionObj.SetActive(false);
		}
	}

	void OnDrag() {
		descriptionObj.SetActive(false);
	}
}
