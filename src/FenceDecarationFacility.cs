/*
 * Keeps the cross pieces of fence decorations in step with neighbouring pieces of the same fence
 * type on the territory grid. Each fence shows its own left pieces when a matching fence sits at
 * LeftGrid and its right pieces when one sits at BottomGrid. It also keeps references to matching
 * fences at RightGrid and TopGrid ("parents") and turns their facing pieces on or off. Placement,
 * moving, unsetting, removal and facing changes all rerun this neighbour check, so links appear
 * and vanish as pieces are placed or taken away.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FenceDecarationFacility : DecorationFacility
{
    /// <summary>
    /// The same-type fence at TopGrid, whose right pieces join onto this fence.
    /// </summary>
    private FenceDecarationFacility topParent;
    /// <summary>
    /// The same-type fence at RightGrid, whose left pieces join onto this fence.
    /// </summary>
    private FenceDecarationFacility rightParent;
    private DecoFacilityProperty property;

    private enum CrossPieceDirection
    {
        Left,
        Right
    }

    /// <summary>
    /// Last grid cell checked while dragging, so the neighbour check runs only when the cell
    /// changes, not on every position update.
    /// </summary>
    private GridUV beforeGrid;
    public override Vector3 Position
    {
        get { return base.Position; }
        set
        {
            base.Position = value;
            if(IsMoving() && !GetGridPoint().Equals(beforeGrid))
            {
                RefreshCrossPiece();
                beforeGrid = GetGridPoint();
            }
        }
    }

    private GameObject[] LeftCrossPieces
    {
        get { return property.fence.leftCrossPieces; }
    }

    private GameObject[] RightCrossPieces
    {
        get { return property.fence.RightCrossPieces; }
    }

    // Use this for initialization
    public override void Start()
    {
        RefreshCrossPiece();
        base.Start();
    }

    public override void Awake()
    {
        // property must be set before the cross-piece arrays are read; all pieces start hidden
        // until Start works out the neighbours.
        property = GetComponent<DecoFacilityProperty>();
        LeftCrossPieceSetActive(false);
        RightCrossPieceSetActive(false);
        base.Awake();
    }

    public override void SetFront()
    {
        base.SetFront();
        RefreshCrossPiece();
    }

    public override void SetBack()
    {
        base.SetBack();
        RefreshCrossPiece();
    }

    public override void MoveStart()
    {
        // Parents are captured at the old spot before moving, so MoveEnd can show their pieces
        // again.
        if (IsPutable())
        {
            RefreshParent();
        }
        base.MoveStart();
    }

    public override void MoveEnd() {
        if (IsPutable())
        {
            RefreshCrossPiece();
        }
        ParentCrossPieceSetActive(true);
        base.MoveEnd();
    }

    /// <summary>
    /// The fence has left the grid, so parents are looked up again and their pieces joining this
    /// fence are hidden.
    /// </summary>
    public override void Unset() {
        base.Unset();
        RefreshParent();
        ParentCrossPieceSetActive(false);
    }

    public override void Remove() {
        if (IsPutable())
        {
            RefreshParent();
        }
        ParentCrossPieceSetActive(false);
        base.Remove();
    }

    /// <summary>
    /// A parent is recorded only when the neighbouring cell holds a different instance of the same
    /// fence master; otherwise it is cleared.
    /// </summary>
    private void RefreshParent()
    {
        if (IsSameFence(RightGrid()))
        {
            rightParent = SingletonBehaviour<IngameTerritory>.Instance.GetAttribute(RightGrid()).Facility as FenceDecarationFacility;
        }
        else
        {
            rightParent = null;
        }

        if (IsSameFence(TopGrid()))
        {
            topParent = SingletonBehaviour<IngameTerritory>.Instance.GetAttribute(TopGrid()).Facility as FenceDecarationFacility;
        }
        else
        {
            topParent = null;
        }
    }

    private void RefreshCrossPiece()
    {
        // Pieces on the old parents are hidden first, so a fence dragged away leaves no link
        // behind before the new neighbours are set.
        ParentCrossPieceSetActive(false);

        LeftCrossPieceSetActive(IsSameFence(LeftGrid()));
        RightCrossPieceSetActive(IsSameFence(BottomGrid()));

        if (IsPutable())
        {
            RefreshParent();
            ParentCrossPieceSetActive(true);
        }
    }

    private bool IsSameFence(GridUV grid) {
        TerritoryAttribute attr = SingletonBehaviour<IngameTerritory>.Instance.GetAttribute(grid);
        if (attr.Facility == null)
        {
            return false;
        }
        // Matching master id means the same fence type; different model id keeps a fence from
        // matching itself.
        return attr.Facility.Model.Mst.id == Model.Mst.id && attr.Facility.Model.id != Model.id;
    }

    /// <summary>
    /// Offsets as the code has them: Left is u+1, Right is u-1, Top is v-1, Bottom is v+1.
    /// </summary>
    private GridUV LeftGrid()
    {
        GridUV gridPoint = GetGridPoint();
        return new GridUV(gridPoint.u + 1, gridPoint.v);
    }

    private GridUV RightGrid()
    {
        GridUV gridPoint = GetGridPoint();
        return new GridUV(gridPoint.u - 1, gridPoint.v);
    }

    private GridUV TopGrid()
    {
        GridUV gridPoint = GetGridPoint();
        return new GridUV(gridPoint.u, gridPoint.v - 1);
    }

    private GridUV BottomGrid()
    {
        GridUV gridPoint = GetGridPoint();
        return new GridUV(gridPoint.u, gridPoint.v + 1);
    }

    public void LeftCrossPieceSetActive(bool active)
    {
        CrossPieceSetActive(CrossPieceDirection.Left, active);
    }

    public void RightCrossPieceSetActive(bool active)
    {
        CrossPieceSetActive(CrossPieceDirection.Right, active);
    }

    /// <summary>
    /// 親のクロスピースのアクティブ状態を変化させる処理
    /// </summary>
    /// <param name="active"></param>
    private void ParentCrossPieceSetActive(bool active)
    {
        if (rightParent != null)
        {
            rightParent.LeftCrossPieceSetActive(active);
        }

        if(topParent != null)
        {
            topParent.RightCrossPieceSetActive(active);
        }
    }

    private void CrossPieceSetActive(CrossPieceDirection direction, bool active) {
        GameObject[] pieces;
        // When facing Front the logical side maps straight to its array. Other directions
        // swap left and right.
        if(direction == CrossPieceDirection.Left)
        {
            if(Direction == FacilityModel.Direction.Front)
            {
                pieces = LeftCrossPieces;
            }
            else
            {
                pieces = RightCrossPieces;
            }
        }
        else
        {
            if (Direction == FacilityModel.Direction.Front)
            {
                pieces = RightCrossPieces;
            }
            else
            {
                pieces = LeftCrossPieces;
            }
        }
        foreach (GameObject piece in pieces)
        {
            piece.SetActive(active);
        }
    }
}
