/*
 * Drives an Animator from NGUI button events. A press sets the pressing bool, a click fires the
 * click trigger, and resuming from pause clears the pressing flag.
 */
using UnityEngine;

/// <summary>
/// ボタンアニメーション
/// </summary>
[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(UIButton))]
public class UIButtonAnimation : MonoBehaviour
{
    const string pressFlag = "pressing";
    const string clickTrigger = "click";

    Animator animator;

    /// <summary>
    /// 初期化
    /// </summary>
    protected virtual void Awake()
    {
        animator = GetComponent<Animator>();
    }

    /// <summary>
    /// フォーカス、クリック
    /// </summary>
    void OnClick()
    {
        if (!this.gameObject.activeSelf)
            return;

        animator.SetTrigger(clickTrigger);
    }

    /// <summary>
    /// 押下状態の変化
    /// </summary>
    void OnPress(bool isPressed)
    {
        animator.SetBool(pressFlag, isPressed);
    }

    void OnApplicationPause(bool pauseStatus)
    {
        // Clearing the flag on resume keeps the button from staying in its pressed animation.
        if (!pauseStatus)
        {
            animator.SetBool(pressFlag, false);
        }
    }
}
