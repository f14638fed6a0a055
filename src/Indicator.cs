/*
 * Moves an up or down arrow so that it points at a target object. A UI target is followed directly
 * in world space, and a field object is projected from the main camera into UI space, using an
 * offset taken from the object's Rect. Update re-places the arrow every frame and disables the
 * component once the target is gone.
 */
using UnityEngine;

public class Indicator : BaseUI {
	public enum Direction
	{
		Up,
		Down,
	}

	// Inspectorで指定
	[SerializeField]
	private GameObject up;
	[SerializeField]
	private GameObject down;
	public  Direction direction;
	
	public enum Type
	{
		UI,
		FieldObject,
	}
	public Type type;
	public GameObject target; 
	public Vector3 localOffset;
	/// <summary>
	/// Computed by ApplyFOOffset from the target's FieldObject Rect, or zero when the target has
	/// none.
	/// </summary>
	Vector3 fieldObjectOffset;


	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="direction">Direction.Up or Direction.Down</param>
	public void Initialize(Direction direction, Type type, GameObject target, Vector3? localOffset = null)
	{
		this.direction = direction;
		this.type = type;
		this.target = target;
		// A null argument keeps the localOffset already set in the Inspector.
		if (localOffset!=null)
		{
			this.localOffset = (Vector3)localOffset;
		}
		ApplyFOOffset();
	}

	// MonoBehavior
	void Update()
	{
		if (target == null)
		{
			// Stops all per-frame work once the target is destroyed or unset.
			this.enabled = false;
			return;
		}
		// UIをターゲットにする
		if (type == Type.UI)
		{
			FocusToUI();
		}
		// 施設物をターゲットにする
		else
		{
			FocusToFieldObject();
		}
		SetActiveDirection();
	}

	private void SetActiveDirection()
	{
		if (direction == Direction.Up)
		{
			up.SetActive(true);
			down.SetActive(false);
		}
		else
		{
			up.SetActive(false);
			down.SetActive(true);
		}
	}

	private void FocusToFieldObject()
	{
		Vector3 position = UnityEngine.Camera.main.WorldToScreenPoint(target.transform.position + fieldObjectOffset);
		// ローカル座標に変換
		position = UICamera.mainCamera.ScreenToWorldPoint(position);
		position.z = 0 ;
		transform.position = position;
		// Applied in local space after the world position is set, so the extra offset follows the
		// parent's scale and rotation.
		this.transform.localPosition += localOffset;
	}

	private void FocusToUI()
	{
		transform.position = target.transform.position;
		this.transform.localPosition += localOffset;
	}
	
	// UnityEditorで実行しないとダメ。
	// ゲームビューでやれば上手くいく
	[ContextMenu("Apply")]
	void ApplyFOOffset()
	{
		FieldObject fo = target.GetComponent<FieldObject>();
		if (fo != null)
		{
			Rect rect = fo.Rect;
			// Example: Rect x=2, y=4, width=2, height=2 gives (-(2+1), 4-1, 0) = (-3, 3, 0).
			fieldObjectOffset = new Vector3(-1 * (rect.x + (rect.width/2)), rect.y - (rect.height/2), 0);
		}
		else
		{
			fieldObjectOffset = Vector3.zero;
		}
	}
}
