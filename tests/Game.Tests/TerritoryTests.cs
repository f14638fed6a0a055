using Xunit;

// The field's grid: a facility placed at a tile is drawn at transformToXY and found again by a tap there.
public class TerritoryTests
{
	[Theory]
	[InlineData(0, 0)]
	[InlineData(3, 7)]
	[InlineData(12, 1)]
	[InlineData(-2, 5)]
	public void GridPointAndWorldPositionAreInverse(int u, int v)
	{
		var world = TerritorySettings.transformToXY(new GridUV(u, v));

		var back = TerritorySettings.transformToGridPoint(world);

		Assert.Equal(u, back.u);
		Assert.Equal(v, back.v);
	}
}
