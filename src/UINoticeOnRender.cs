/*
 * Forwards Unity's render callback as an OnRender message to the components on this object.
 */
using UnityEngine;

public class UINoticeOnRender : UnityEngine.MonoBehaviour {
  void Start() {
    // 描画される required
    this.gameObject.AddComponent<SpriteRenderer>();
  }

  void OnWillRenderObject() {
		base.gameObject.SendMessage("OnRender");
	}
}
