/*
 * Provides the shared base for objects placed on the territory grid: conversion between world
 * position and grid cells through TerritorySettings, facing stored as the sign of localScale.x,
 * and draw order derived from position. UpdateOrders computes one order value and applies it both
 * as z and as sprite sorting order. Sprites listed in bgSprites are instead kept on the ground
 * projection layer at order 0. Rect and ToolTipPosition derive a local box from the 2D collider
 * for placing UI.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class FieldObject : MonoBehaviour
{
	[SerializeField]
	protected Animator animator;

	[SerializeField]
	protected List<SpriteRenderer> bgSprites = new List<SpriteRenderer>();

	public GridUV GetGridPoint()
	{
		return TerritorySettings.transformToGridPoint(base.transform.position);
	}

	/// <summary>
	/// Snaps the object to the cell's world point and returns the resulting position.
	/// </summary>
	public Vector3 SetGridPoint(GridUV uv)
	{
		base.transform.position = TerritorySettings.transformToXY(uv);
		return base.transform.position;
	}

	public virtual void CloseAllRetainUI()
	{
	}

	public virtual void OnTap(bool isHome)
	{
		if (animator != null)
		{
			animator.enabled = true;
			animator.SetTrigger("Tap");
		}
	}

	/// <summary>
	/// Abs keeps the scale's size and changes only its sign; SetBack makes it negative, which
	/// IsFront reads as facing back.
	/// </summary>
	public virtual void SetFront()
	{
		Vector3 localScale = base.transform.localScale;
		localScale.x = Mathf.Abs(localScale.x);
		base.transform.localScale = localScale;
	}

	public virtual void SetBack()
	{
		Vector3 localScale = base.transform.localScale;
		localScale.x = 0f - Mathf.Abs(localScale.x);
		base.transform.localScale = localScale;
	}

	/// <summary>
	/// Disables both colliders and this component, but the GameObject stays active and visible.
	/// </summary>
	public void Deactivate()
	{
		if (base.collider != null)
		{
			base.collider.enabled = false;
		}
		if (base.collider2D != null)
		{
			base.collider2D.enabled = false;
		}
		base.enabled = false;
	}

	public virtual bool IsFront
	{
		get
		{
			return base.transform.localScale.x >= 0f;
		}
	}

	public virtual Vector3 GetCenterPoint()
	{
		return base.transform.position;
	}

	public Vector3 Pivot
	{
		get
		{
			return base.transform.InverseTransformPoint(GetCenterPoint());
		}
	}

	protected virtual void UpdateOrders()
	{
		int order = OrderInLayerManager.CalculateOrderInLayer(base.transform.position);
		SetZOrder(order);
		SetOrderInLayer(order);
	}

	protected virtual void SetZOrder(float order)
	{
		Vector3 position = base.transform.position;
		position.z = order;
		base.transform.position = position;
	}

	protected virtual void SetOrderInLayer(int order)
	{
		// The true argument includes inactive children, so sprites hidden now are also sorted when
		// shown.
		SpriteRenderer[] componentsInChildren = base.gameObject.GetComponentsInChildren<SpriteRenderer>(true);
		foreach (SpriteRenderer spriteRenderer in componentsInChildren)
		{
			if (bgSprites.Contains(spriteRenderer))
			{
				spriteRenderer.sortingLayerName = "ProjectionToGround";
				spriteRenderer.sortingOrder = 0;
			}
			else
			{
				spriteRenderer.sortingOrder = order;
			}
		}
	}

	/// <summary>
	/// Box relative to the transform with y flipped. For example, extents (1, 0.5) centered on the
	/// position give Rect(-1, 0.5, 2, 1); with no 2D collider it is an empty rect at zero.
	/// </summary>
	public Rect Rect
	{
		get
		{
			if (base.collider2D != null)
			{
				Bounds bounds = base.collider2D.bounds;
				Vector3 offset = base.transform.position - bounds.center;
				return new Rect(offset.x - bounds.extents.x, (offset.y - bounds.extents.y) * -1f, bounds.extents.x * 2f, bounds.extents.y * 2f);
			}
			return new Rect(0f, 0f, 0f, 0f);
		}
	}

	/// <summary>
	/// Offsets from the rect corner by a quarter of its width and height; the example rect above
	/// gives (-0.5, 0.25).
	/// </summary>
	public virtual Vector3 ToolTipPosition()
	{
		Rect rect = Rect;
		return new Vector3(rect.x + rect.width / 4f, rect.y - rect.height / 4f);
	}
}
