/*
 * Drives an orthographic camera over a 2D play area from FingerGestures input, with drag panning
 * and inertia, edge-of-screen finger steering, pinch zoom and scripted focusing on a transform.
 * The finger handlers only record state (dragGesture, inDrag, otherTouchCounter, IdealZoomAmount).
 * Update then works out idealPos each frame, from a focus target or from Steer. It clamps idealPos
 * to the move-area collider or to a UI element's bounds, and then eases the real position and zoom
 * toward the ideal values. SingleAwake must run before ZoomAmount is set, because the zoom is
 * measured from the orthographic size it captures there.
 */
using UnityEngine;
using System.Collections;

public class IngameCamera : SingletonBehaviour<IngameCamera> 
{
    private enum MoveMode
    {
        Drag,
        FingerPoint
    }

    /// <summary>
    /// Read only in ConstrainToBounds, for its manualHeight.
    /// </summary>
    [SerializeField]
    private UIRoot uiRoot;
    [SerializeField]
    private BoxCollider moveArea;

    /// <summary>
    /// Per-second factor that pulls the leftover drag velocity toward zero once the finger lifts.
    /// </summary>
    [SerializeField]
    private float inertiaDamp = 5.0f;
    [SerializeField]
    private float smoothSpeed = 10.0f;
    [SerializeField]
    private float moveVelocityLimit = 3000.0f;

    [SerializeField]
    private float zoomSpeed = 5.0f;
    [SerializeField]
    private float minZoomAmount = 0f;
    [SerializeField]
    private float maxZoomAmount = 50.0f;
    [SerializeField]
    private float zoomSmoothSpeed = 4;

    /// <summary>
    /// Dead zone for FingerPoint mode, as a fraction of the half-screen measured from the centre; a
    /// finger nearer the centre than this does not steer on that axis.
    /// </summary>
    [SerializeField]
    private Vector2 moveStartRate = new Vector2(0.3f,0.6f);
    [SerializeField]
    private float moveAmount = 100.0f;

    private MoveMode mode = MoveMode.Drag;

    /// <summary>
    /// Stays false until Start, so Update does not steer before idealPos has been initialised.
    /// </summary>
    private bool steer = false; 
    private Transform cachedTransform;
    private Vector3 idealPos;
    private Vector3 lastMove = Vector3.zero;
    /// <summary>
    /// Captured in SingleAwake; the zoom amount is subtracted from it, so a larger zoom means a
    /// smaller orthographic size.
    /// </summary>
    private float defaultOrthoSize;
    private float    idealZoomAmount;
    private float    zoomAmount;
    public float IdealZoomAmount {
        get {
            return idealZoomAmount;
        }
        set {
            idealZoomAmount = Mathf.Clamp(value, minZoomAmount, maxZoomAmount);
        }
    }
    public float ZoomAmount 
    {
        get 
        {
            return zoomAmount;
        }
        set 
        {
            zoomAmount = Mathf.Clamp (value, minZoomAmount, maxZoomAmount);
            // For example, with a default size of 10 and a zoom of 4, the size is 6; a zoom larger
            // than the default size gives the floor of 0.1.
            camera.orthographicSize = Mathf.Max (defaultOrthoSize - zoomAmount, 0.1f);
        }
    }
    private float Size { get {
            return camera.orthographicSize;
        }
    }
    /// <summary>
    /// Half the visible width in world units: the orthographic size is half the visible height,
    /// scaled by the aspect ratio. For example, size 5 on 1920x1080 gives about 8.89.
    /// </summary>
    private float ViewSizeX { 
        get {
            return Size * Screen.width / Screen.height;
        }
    }
    private float ViewSizeY {  
        get {
            return Size;
        }
    }

    private DragGesture dragGesture;
    private bool inDrag = false;
    /// <summary>
    /// Counts extra fingers pressed during a drag in FingerPoint mode; while it is above zero,
    /// steering pauses and the drag gesture is not updated.
    /// </summary>
    private int otherTouchCounter = 0;

    private Transform target = null;
    private Vector3 focusStartPos;
    private float focusStartZoom;
    private BaseUI uiTarget = null;
    public System.Action OnDrag;
    private bool isFocusing = false;
    private Vector3 offset = Vector3.zero;

    override public void SingleAwake ()
    {
        cachedTransform = transform;
        defaultOrthoSize = camera.orthographicSize;
    }

    void Start()
    {
        idealPos = cachedTransform.position;
        steer = true;
    }

    #region FocusEffect
    public void JumpTo(Transform target)
    {
        JumpTo(target.position);
    }

    /// <summary>
    /// Moves the camera at once with no easing, and sets idealPos to the same point so Update does
    /// not pull it back.
    /// </summary>
    public void JumpTo(Vector3 targetPosition)
    {
        targetPosition.z = 0f;
        cachedTransform.position = targetPosition;
        idealPos = targetPosition;
    }

    public Coroutine FocusTo(Transform target, System.Action callback = null) {
        return FocusTo(target, Vector3.zero, callback);
    }

    /// <summary>
    /// Reset is skipped while a previous focus is running, but target is overwritten anyway. The
    /// start position and start zoom let ApplyZoom blend the zoom along the path. A null target
    /// starts nothing and returns null.
    /// </summary>
    public Coroutine FocusTo(Transform target, Vector3 offset, System.Action callback = null)
    {
        Reset();
        if (target != null)
        {
            this.target = target;
            focusStartPos = cachedTransform.position;
            focusStartZoom = ZoomAmount;
            return StartCoroutine(WaitForArrive(callback, offset));
        } 
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Only waits; Update does the movement. The arrival point is fixed when the coroutine starts,
    /// so a moving target is judged against its first position. It ends at 5 seconds, within 0.01
    /// units, or at under 7% of the first distance (from 100 units away, that is under 7). target
    /// is not cleared afterwards, so the camera keeps following it until Reset.
    /// </summary>
    private IEnumerator WaitForArrive(System.Action callback, Vector3 offset)
    {
        float maxTime = 5.0f;
        float arriveRate = 0.07f;
        float epsilon = 0.01f;
        Vector3 targetPosition = target.position + offset;
        this.offset = offset;
        float firstDistance = Vector2.Distance(transform.position, targetPosition);
        isFocusing = true; 
        while(true) {
            maxTime -= Time.deltaTime;
            if (maxTime < 0f) break;
            if (Vector2.Distance(transform.position, targetPosition) < epsilon) break;
            if (Vector2.Distance(transform.position, targetPosition) / firstDistance < arriveRate) break;
            yield return null;
        }
        isFocusing = false;
        if(callback != null) callback();
    }
    #endregion

    #region SetFocusTarget
    /// <summary>
    /// While uiTarget is set, Update clamps the camera so that element stays on screen, and
    /// OnFingerDown ignores touches.
    /// </summary>
    public void SetBounds(BaseUI uiTarget)
    {
        Reset();
        this.uiTarget = uiTarget;
    }

    public void Reset()
    {
        // A focus in progress cannot be cancelled here, because its target must stay set until
        // WaitForArrive finishes.
        if (isFocusing) return;
        target = null;
        uiTarget = null;
        offset = Vector3.zero;
    }
    #endregion

    public void ResetDrag()
    {
        inDrag = false;
        otherTouchCounter = 0;
        dragGesture = null;
    }

    public void SetSteer(bool active)
    {
        steer = active;
    }

    /// <summary>
    /// Switching to Drag mode also drops any drag in progress, so a FingerPoint gesture cannot
    /// carry over as a pan.
    /// </summary>
    public void IntoDragMode()
    {
        if (mode != MoveMode.Drag)
        {
            mode = MoveMode.Drag;
            Reset();
            ResetDrag();
        }
    }

    public void IntoFingerPointMode()
    {
        if (mode != MoveMode.FingerPoint)
        {
            mode = MoveMode.FingerPoint;
            Reset();
        }
    }
    /// <summary>
    /// Ignored while a focus target or UI bounds target is set. A first touch drops any old
    /// gesture. A second finger during a drag is counted in FingerPoint mode, but cancels the drag
    /// in Drag mode. In every handled case the inertia is cleared and idealPos snaps to the current
    /// position, so the camera stops.
    /// </summary>
    void OnFingerDown(FingerDownEvent e)
    {
        if (target != null) return;
        if(uiTarget != null) return;

        bool isTouchTrigger = false;
        if (inDrag)
        {
            if (IsDifferentFromDragFinger(e.Finger))
            {
                isTouchTrigger = true;
                if (mode == MoveMode.FingerPoint)
                {
                    otherTouchCounter++;
                }
                else
                {
                    ResetDrag();
                }
            }
        }
        else
        {
            isTouchTrigger = true;
            ResetDrag();
        }

        if (isTouchTrigger)
        {
            lastMove = Vector3.zero;
            idealPos = cachedTransform.position;
        }
    }

    /// <summary>
    /// Only the release of a non-drag finger during a FingerPoint drag decrements the counter. Any
    /// other release clears it, including the drag finger's own.
    /// </summary>
    void OnFingerUp(FingerUpEvent e)
    {
        if (inDrag && mode == MoveMode.FingerPoint && IsDifferentFromDragFinger(e.Finger))
        {
            otherTouchCounter = Mathf.Max(otherTouchCounter - 1, 0);
        }
        else
        {
            otherTouchCounter = 0;
        }
    }

    /// <summary>
    /// While extra fingers are counted in FingerPoint mode, dragGesture is left as it was, even
    /// when the gesture ends.
    /// </summary>
    void OnFingerDrag(DragGesture gesture) 
    {
        if (gesture.State == GestureRecognitionState.Started)
        {
            inDrag = true;
        }
        if (gesture.State == GestureRecognitionState.Ended)
        {
            inDrag = false;
        }
        bool process = true;
        if (mode == MoveMode.FingerPoint && otherTouchCounter > 0)
        {
            process = false;
        }
        if (process)
        {
            dragGesture = inDrag ? gesture : null;
        }
    }

    void OnFingerPinch(PinchGesture gesture) 
    {
        // A positive pinch delta, in centimetres, raises the zoom and so shrinks the orthographic
        // size; the setter clamps the result.
        IdealZoomAmount += zoomSpeed * gesture.Delta.Centimeters();
    }

    /// <summary>
    /// Compares against the first finger of the current drag; with no drag or no finger, nothing
    /// counts as different.
    /// </summary>
    bool IsDifferentFromDragFinger(FingerGestures.Finger finger)
    {
        if(dragGesture == null)
        {
            return false;
        }
        if (dragGesture.Fingers.Count < 1)
        {
            return false;
        }
        if (dragGesture.Fingers[0].Index == finger.Index)
        {
            return false;
        }
        return true;
    }

    #region  Camera Control
    /// <summary>
    /// The order matters: compute the target point, constrain it, then apply it. With a uiTarget,
    /// the constrained point comes from the current position, so any steering result in that frame
    /// is discarded.
    /// </summary>
    void Update()
    {
        if (target != null)
        {
            idealPos = target.position + offset;
        }
        else if (steer)
        {
            Steer();
        }

        if (uiTarget == null)
        {
            idealPos = ConstrainToMoveArea(idealPos);
        }
        else
        {
            idealPos = ConstrainToBounds(cachedTransform.position);
        }
        ApplyPosition();

        ApplyZoom();
    }

    /// <summary>
    /// In Drag mode, a drag with more than one finger is cancelled. A frame with no finger movement
    /// keeps the previous lastMove, so the inertia after release starts from the last real motion.
    /// </summary>
    void Steer()
    {
        if (mode == MoveMode.FingerPoint)
        {
            if (dragGesture != null && otherTouchCounter <= 0)
            {
                MoveToFinger();
            }
        }
        else if (mode == MoveMode.Drag)
        {
            if (dragGesture != null)
            {
                if (dragGesture.Fingers.Count != 1)
                {
                    dragGesture = null;
                    return;
                }

                if (dragGesture.DeltaMove.SqrMagnitude() > 0f)
                {
                    if (OnDrag != null) OnDrag();
                    // Size*2 is the visible height in world units, so dividing by Screen.height
                    // converts pixels to world units. For example, with size 5 and a height of
                    // 1000, 100 px moves 1 unit. The move is subtracted so the scene follows the
                    // finger.
                    Vector3 move = Size * 2.0f * dragGesture.DeltaMove / Screen.height;
                    idealPos -= move;
                    lastMove = move;
                }
            }
            else
            {
                // With inertiaDamp 5 at 60 fps, the velocity loses about 8% each frame.
                lastMove = Vector3.Lerp(lastMove, Vector3.zero, Time.deltaTime * inertiaDamp);
                idealPos -= lastMove;
            }
        }
    }

    void MoveToFinger()
    {
        if (dragGesture.Fingers.Count != 1)
        {
            return;
        }
        FingerGestures.Finger finger = dragGesture.Fingers[0];

        float centerX = Screen.width * 0.5f;
        float centerY = Screen.height * 0.5f;

        float ratioX = (finger.Position.x - centerX) / centerX;//([ -1.0 ~ 1.0 ] : center ~ screen)
        float ratioY = (finger.Position.y - centerY) / centerY;//([ -1.0 ~ 1.0 ] : center ~ screen)

        // For example, on a 1000 px wide screen a finger at x=950 gives a ratio of 0.9. Removing
        // the 0.3 dead zone leaves 0.6, so with moveAmount 100 the ideal point is 60 units right
        // of the camera.
        ratioX = Mathf.Sign(ratioX) * Mathf.Clamp01(Mathf.Abs(ratioX) - moveStartRate.x);
        ratioY = Mathf.Sign(ratioY) * Mathf.Clamp01(Mathf.Abs(ratioY) - moveStartRate.y);

        Vector3 moveVector = moveAmount * new Vector3(ratioX, ratioY);
        idealPos = transform.localPosition + moveVector; 
    }


    /// <summary>
    /// 座標のServoで更新
    /// /// </summary>
    void ApplyPosition()
    {
        // While dragging in Drag mode with the whole view inside the move area, the camera snaps
        // to idealPos and tracks the finger 1:1. Otherwise it eases exponentially by smoothSpeed.
        if (mode == MoveMode.Drag && dragGesture != null && IsMoveAreaPoint(cachedTransform.position))
        {
            cachedTransform.position = idealPos;
        }
        else
        {
            Vector3 nextPos = Vector3.Lerp(cachedTransform.position, idealPos, Time.deltaTime * smoothSpeed);
            if (target != null)
            {
                float nextMoveVelocity = Vector2.Distance(nextPos, cachedTransform.position) / Time.deltaTime;
                if (nextMoveVelocity > moveVelocityLimit)
                {
                    // Shortens the step to the speed cap; for example, with a limit of 3000 and a
                    // 0.016 s frame, a step is at most 48 units.
                    nextPos = Vector3.Lerp(cachedTransform.position, nextPos, moveVelocityLimit / nextMoveVelocity);
                }
            }
            cachedTransform.position = nextPos;
        }
    }

    /// <summary>
    /// ズームのServoで更新
    /// </summary>
    void ApplyZoom()
    {
        // This local zoomSpeed is separate from the pinch field of the same name.
        bool zoomByMove = false;
        float zoomSpeed = zoomSmoothSpeed;
        if (target != null)
        {
            float distance = (idealPos - focusStartPos).magnitude;
            if (distance > 0.1f)
            {
                zoomByMove = true;
                // While following a target, the zoom is tied to the fraction of the path
                // travelled: halfway there gives the midpoint between the start zoom and the ideal
                // zoom. A target within 0.1 of the start falls back to time easing at four times
                // the speed.
                float rate = Mathf.Clamp01((cachedTransform.position - focusStartPos).magnitude / distance);
                ZoomAmount = Mathf.Lerp(focusStartZoom, IdealZoomAmount, rate);
            }
            else
            {
                zoomSpeed *= 4.0f;
            }
        }

        if (!zoomByMove)
        {
            ZoomAmount = Mathf.Lerp(ZoomAmount, IdealZoomAmount, Time.deltaTime * zoomSpeed);
        }
    }

    /// <summary>
    /// Insets the bounds by half the view on x and y, so the visible rectangle stays inside the
    /// collider. Without a moveArea, the position is returned unchanged.
    /// </summary>
    Vector3 ConstrainToMoveArea(Vector3 pos)
    {
        if (moveArea)
        {
            Vector3 moveAreaBoundMin = moveArea.bounds.min;
            Vector3 moveAreaBoundMax = moveArea.bounds.max;

            //max - min <  ViewSize * 2 の場合
            //ターゲットが動き回って映すようなもので想定外

            //画面左上に映るワールド座標（固定値は画面に映る空間の余白、例えば画面左上の場合は右下にカメラがきてしまってもいいやという設計想定）
            pos.x = Mathf.Clamp(pos.x, moveAreaBoundMin.x + ViewSizeX, moveAreaBoundMax.x - ViewSizeX);
            pos.y = Mathf.Clamp(pos.y, moveAreaBoundMin.y + ViewSizeY, moveAreaBoundMax.y - ViewSizeY);

            pos.z = Mathf.Clamp(pos.z, moveAreaBoundMin.z, moveAreaBoundMax.z);
        }
        return pos;
    }

    Vector3 ConstrainToBounds(Vector3 pos)
    {
        if (uiTarget == null)
        {
            return pos;
        }

        //manualHeight,manualWidthをConnectUIRootFreeAspectで書き換えている
        //スマホは800x1200が使用されている想定
        // ないと仮定するとScreen.width,Screen.heightから比率を計算する
        float height = uiRoot.manualHeight;
        // The width is derived from the UI root's height and the screen aspect ratio, so it is in
        // the same units as the UI element's bounds.
        float width = height * Screen.width / (float)Screen.height;

        //画面中央からその値ずつ移動可能
        float halfHeight = height * 0.5f;
        float halfWidth = width * 0.5f;

        Bounds b = uiTarget.GetBounds();

        //画面中央原点とした
        //NGUIの場合は原点は画面中央


        Vector3 b_HalfSize = b.size * 0.5f;
        float b_minX = uiTarget.transform.localPosition.x + b.center.x - b_HalfSize.x;
        float b_maxX = uiTarget.transform.localPosition.x + b.center.x + b_HalfSize.x;
        float b_minY = uiTarget.transform.localPosition.y + b.center.y - b_HalfSize.y;
        float b_maxY = uiTarget.transform.localPosition.y + b.center.y + b_HalfSize.y;
        Vector3 resetPos = Vector3.zero;

        // Each overflow beyond a screen half is added to pos. For example, with a half-width of
        // 400 and b_maxX of 450, the x shift is +50. If both sides overflow, the max side wins
        // because it is assigned second.
        if (b_minX < 0 && b_minX < -halfWidth)
        {
            resetPos.x = b_minX - (-halfWidth);
        }
        if (b_maxX > 0 && b_maxX > halfWidth)
        {
            resetPos.x = b_maxX - halfWidth;
        }

        if (b_minY < 0 && b_minY < -halfHeight)
        {
            resetPos.y = b_minY - (-halfHeight);
        }
        if (b_maxY > 0 && b_maxY > halfHeight)
        {
            resetPos.y = b_maxY - halfHeight;
        }

        return pos + resetPos;
    }

    /// <summary>
    /// Tests the view's two opposite corners against the collider bounds. The corners keep pos.z,
    /// so z must also lie inside the bounds. Without a moveArea, every point passes.
    /// </summary>
    bool IsMoveAreaPoint(Vector3 pos)
    {
        if (moveArea)
        {
            Bounds bounds = moveArea.bounds;

            if (!bounds.Contains(pos - new Vector3(ViewSizeX, ViewSizeY))) {
                return false;
            }
            if (!moveArea.bounds.Contains(pos + new Vector3(ViewSizeX, ViewSizeY)))
            {
                return false;
            }
        }
        return true;
    }
    #endregion
}
