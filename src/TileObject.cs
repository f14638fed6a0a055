using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A field object that takes up a rectangle of tiles: facilities, obstacles, land blocks, boards.
/// Its transform sits on the centre of its grid point, the footprint's tile with the smallest u
/// and v, which is the topmost tile on screen. The footprint covers GetGridSize() tiles from
/// there in +u and +v.
/// </summary>
public class TileObject : FieldObject
{
	/// <summary>
	/// Local depth range used by CalculateZOrder: 0 is the back of the footprint and -100 its
	/// front, so nearer points get smaller z and draw over farther ones.
	/// </summary>
	protected const float zOrderBack = 0f;
	protected const float zOrderFront = -100f;

	/// <summary>
	/// Offsets of the part groups: far parts stay at the back, middle parts move half way and
	/// near parts to the front.
	/// </summary>
	private const float deepZOffset = 0f;
	private const float middleZOffset = -50f;
	private const float shallowZOffset = -100f;

	/// <summary>
	/// Full path of the tap state. Leaving it ends the tap animation.
	/// </summary>
	private static readonly string tapStateName = "Base Layer.Tap";

	/// <summary>
	/// Footprint of objects that do not compute their own size.
	/// </summary>
	[SerializeField]
	protected GridUV gridSize = GridUV.one;

	/// <summary>
	/// Parts drawn near, far, and at a middle depth. Start moves each group into its part of the
	/// local depth range, so avatars inside the footprint pass behind the near parts and in front
	/// of the far ones.
	/// </summary>
	[SerializeField]
	protected List<GameObject> shallowObjects = new List<GameObject>();

	[SerializeField]
	protected List<GameObject> deepObjects = new List<GameObject>();

	[SerializeField]
	protected List<GameObject> middleObjects = new List<GameObject>();

	/// <summary>
	/// The territory attribute of the first footprint tile on the grid. IngameTerritory sets it on
	/// Put and clears it on Remove, and finds the object's tile group through it.
	/// </summary>
	public TerritoryAttribute GridAttribute { get; set; }

	//================================================================
	// Life cycle
	//================================================================

	/// <summary>
	/// An AnimatorEventHandler on the object reports the end of the tap animation to
	/// OnEndTapAnimation. Subclasses that drive the handler themselves replace the report.
	/// </summary>
	public virtual void Awake()
	{
		AnimatorEventHandler eventHandler = GetComponent<AnimatorEventHandler>();
		if (eventHandler != null)
		{
			eventHandler.OnStateChanged = OnAnimatorStateChanged;
		}
	}

	/// <summary>
	/// Sets the depth of the part groups and sorts the object by where it stands once it is in
	/// the scene.
	/// </summary>
	public virtual void Start()
	{
		AddLocalZOrder(deepObjects, deepZOffset);
		AddLocalZOrder(middleObjects, middleZOffset);
		AddLocalZOrder(shallowObjects, shallowZOffset);
		UpdateOrders();
	}

	/// <summary>
	/// Shifts each part's local z by offset and keeps it inside the footprint's depth range. For
	/// example a middle part at z -20 goes to -70, a near part at -20 to -99.
	/// </summary>
	private void AddLocalZOrder(List<GameObject> objects, float offset)
	{
		foreach (GameObject obj in objects)
		{
			if (obj == null)
			{
				continue;
			}
			Vector3 pos = obj.transform.localPosition;
			pos.z = Mathf.Clamp(pos.z + offset, zOrderFront + 1f, zOrderBack);
			obj.transform.localPosition = pos;
		}
	}

	private void OnAnimatorStateChanged(AnimatorStateInfo previous, AnimatorStateInfo current)
	{
		if (previous.nameHash == Animator.StringToHash(tapStateName))
		{
			OnEndTapAnimation(previous, current);
		}
	}

	/// <summary>
	/// The tap animation has played to its end: the animator is stopped until the next tap turns
	/// it on again.
	/// </summary>
	public virtual void OnEndTapAnimation(AnimatorStateInfo previous, AnimatorStateInfo current)
	{
		if (animator != null)
		{
			animator.enabled = false;
		}
	}

	//================================================================
	// Grid
	//================================================================

	/// <summary>
	/// Number of tiles covered along u and v.
	/// </summary>
	public virtual GridUV GetGridSize()
	{
		return gridSize;
	}

	/// <summary>
	/// The position moved onto the centre of the tile it lies on. z is kept.
	/// </summary>
	public Vector3 CalculateGridPosition(Vector3 position)
	{
		Vector3 snapped = TerritorySettings.transformToXY(TerritorySettings.transformToGridPoint(position));
		snapped.z = position.z;
		return snapped;
	}

	/// <summary>
	/// How far the object stands off the tile centre it would snap to, in x and y. Zero once the
	/// object is on the grid.
	/// </summary>
	public Vector3 AdjustGridBaseVector()
	{
		Vector3 offset = transform.position - CalculateGridPosition(transform.position);
		offset.z = 0f;
		return offset;
	}

	/// <summary>
	/// Centre of the whole footprint, e.g. half a tile down in u and v from the transform for a
	/// 2x2 object.
	/// </summary>
	public override Vector3 GetCenterPoint()
	{
		GridUV size = GetGridSize();
		float length = TerritorySettings.gridLength;
		return transform.position
			+ ((size.u - 1) * 0.5f * length) * TerritorySettings.axisU
			+ ((size.v - 1) * 0.5f * length) * TerritorySettings.axisV;
	}

	/// <summary>
	/// Top vertex of the footprint: the top corner of the grid point's tile.
	/// </summary>
	public Vector3 GetTopPoint()
	{
		return transform.position + new Vector3(0f, TerritorySettings.gridHeight * 0.5f, 0f);
	}

	/// <summary>
	/// Bottom vertex of the footprint: the bottom corner of its last tile.
	/// </summary>
	public Vector3 GetBottomPoint()
	{
		GridUV size = GetGridSize();
		float length = TerritorySettings.gridLength;
		return GetTopPoint()
			+ (size.u * length) * TerritorySettings.axisU
			+ (size.v * length) * TerritorySettings.axisV;
	}

	//================================================================
	// Depth
	//================================================================

	/// <summary>
	/// Depth for something standing at position inside the footprint, so that it sorts between
	/// the object's own parts: the back vertex gives 0 and the front vertex -100, in proportion to
	/// the distance walked in u plus v. Points outside are clamped to that range. With local the
	/// value is relative to this object's z; otherwise it is the world z.
	/// </summary>
	public float CalculateZOrder(Vector3 position, bool local)
	{
		Vector3 uv = TerritorySettings.transformToUV(position);
		Vector3 topUV = TerritorySettings.transformToUV(GetTopPoint());
		GridUV size = GetGridSize();
		float depthLength = (size.u + size.v) * TerritorySettings.gridLength;

		float rate = 0f;
		if (depthLength > 0f)
		{
			rate = Mathf.Clamp01(((uv.x - topUV.x) + (uv.y - topUV.y)) / depthLength);
		}

		float z = Mathf.Lerp(zOrderBack, zOrderFront, rate);
		return local ? z : transform.position.z + z;
	}
}
