using UnityEngine;

/// <summary>
/// An avatar of another player visiting this territory, with the area it wanders in. The area is
/// the parallelogram spanned from AreaStartPos by AreaSizeU along TerritorySettings.axisU and
/// AreaSizeV along axisV, in world units.
/// </summary>
public class VisitedAvatar
{
	private readonly AvatarControl control;

	private readonly Vector2 areaStartPos;

	private readonly float areaSizeU;

	private readonly float areaSizeV;

	public VisitedAvatar(AvatarControl control, Vector2 areaStartPos, float areaSizeU, float areaSizeV)
	{
		this.control = control;
		this.areaStartPos = areaStartPos;
		this.areaSizeU = areaSizeU;
		this.areaSizeV = areaSizeV;
	}

	public AvatarControl Control
	{
		get { return control; }
	}

	public Vector2 AreaStartPos
	{
		get { return areaStartPos; }
	}

	public float AreaSizeU
	{
		get { return areaSizeU; }
	}

	public float AreaSizeV
	{
		get { return areaSizeV; }
	}
}
