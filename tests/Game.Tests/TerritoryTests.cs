using Xunit;

// The field's grid: a facility placed at a tile is drawn at transformToXY and found again by a tap there.
public class TerritoryTests
{
	[Fact]
	public void GridPointAndWorldPositionAreInverse()
	{
		var world = TerritorySettings.transformToXY(new GridUV(12, 7));

		var back = TerritorySettings.transformToGridPoint(world);

		Assert.Equal(12, back.u);
		Assert.Equal(7, back.v);
	}
}
