/*
 * A tooltip that follows a Transform in the game world. Initialize stores the target and offsets,
 * caches the widget bounds and places the tooltip. Update then repositions it each frame by
 * projecting the target through the main camera into the UI camera's space. When the target is
 * gone, the tooltip closes itself and stops updating.
 */
using UnityEngine;

public class ToolTipUI : BaseUI
{
    /// <summary>
    /// 追従対象
    /// </summary>
    protected Transform target;

    /// <summary>
    /// Widgetのバウンド
    /// </summary>
    Bounds bounds;

    /// <summary>
    /// offset
    /// </summary>
    Vector3 offset;

    /// <summary>
    /// 現在ローカル座標
    /// </summary>
    Vector3 localOffset = Vector3.zero;

    /// <summary>
    /// UI開いている時にも閉じる許可するか。
    /// </summary>
    bool permitClose = true;

    /// <summary>
    /// UI開いている時にも閉じるか
    /// </summary>
    public bool IsPermittedCloseWhenUIOpen
    {
        get
        {
            return permitClose;
        }
        set
        {
            permitClose = value;
        }
    }

    /// <summary>
    /// 初期化
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        SetRenderQueue();
    }

    public virtual void SetRenderQueue()
    {
        if (mainPanel != null)
        {
            // Tooltips use a fixed render queue of 4000, which is set only when a main panel
            // exists.
            BaseRenderQueue = 4000;
        }
    }

    /// <summary>
    /// 初期化
    /// </summary>
    public virtual void Initialize(Transform target, Vector3 offset, Vector3? localOffset = null)
    {
        this.target = target;
        this.offset = offset;
        // Without a localOffset argument the previous value is kept, which starts at zero.
        if (localOffset != null)
        {
            this.localOffset = localOffset.Value;
        }
        CalcBounds();
        ApplyLocalOffset();
    }

    /// <summary>
    /// バウンド計算
    /// </summary>
    protected void CalcBounds()
    {
        bounds = NGUIMath.CalculateRelativeWidgetBounds(this.transform, false);
    }

    /// <summary>
    /// アップデート
    /// </summary>
    protected virtual void Update()
    {
        ApplyLocalOffset();
    }

    /// <summary>
    /// ローカルオフセットを適用
    /// </summary>
    private void ApplyLocalOffset()
    {
        if (target == null || this == null || gameObject == null)
        {
            // A missing target closes the tooltip and disables this component, so Update no longer
            // runs this method.
            Close();
            base.enabled = false;
            return;
        }
        // The world position plus offset becomes screen pixels through the main camera, then UI
        // world space through the NGUI camera. z is cleared to keep the tooltip on the UI plane,
        // and localOffset is added in UI units.
        Vector3 v = Camera.main.WorldToScreenPoint(target.position + offset);
        v = UICamera.mainCamera.ScreenToWorldPoint(v);
        v.z = 0;
        transform.position = v + localOffset;
    }


    #region Base
    /// <summary>
    /// UI破棄
    /// </summary>
    public override void Close(bool animation)
    {
        base.Close(animation);
    }

    /// <summary>
    /// サイズ取得
    /// </summary>
    public override Bounds GetBounds()
    {
        // Returns the bounds cached by CalcBounds rather than recomputing them.
        return bounds;
    }
    #endregion

    /// <summary>
    /// オフセット変更
    /// </summary>
    public void SetOffset(Vector3 newOffset)
    {
        this.offset = newOffset;
    }
}
