/*
 * Mirrors the press state of a drag-drop item into the Animator's pressing bool.
 * ForceReleaseAnimation lets other code clear that bool without a release event.
 */
using UnityEngine;
/// <summary>
/// UIドラッグドロップアニメーション
/// </summary>
[RequireComponent(typeof(UIDragDropItem))]
[RequireComponent(typeof(Animator))]
public class UIDragDropAnimation : MonoBehaviour
{

    const string pressFlag = "pressing";

    Animator animator;

    /// <summary>
    /// 初期化
    /// </summary>
    protected virtual void Awake()
    {
        animator = GetComponent<Animator>();
    }

    /// <summary>
    /// 押下状態の変化
    /// </summary>
    void OnPress(bool isPressed)
    {
        animator.SetBool(pressFlag, isPressed);
    }

    public void ForceReleaseAnimation()
    {
        animator.SetBool(pressFlag, false);
    }

}
