using System.Linq;
using UnityEngine;
using Xunit;

// A player past the tutorial starts in the town: the Ingame scene builds the field from the server's data.
public class IngameTests
{
	[Fact]
	public void VeteranStartsInTheTownWithTheirFacilitiesBuilt()
	{
		Assert.True(Play.Login("veteran", "Ingame"));

		var built = SingletonBehaviour<FacilityManager>.Instance.FindAll(f => true).Select(f => f.Model.id.Value).OrderBy(id => id);
		var owned = GameServer.Server.Store.List("facilities").Select(f => (int)f["id"]).OrderBy(id => id);
		Assert.Equal(owned, built);
		// The field's objects start and update on the frames after the load; none of them fails.
		Assert.False(Play.Until(() => SingletonBehaviour<GameController>.Instance.IsError, 2));
		Assert.Null(GameObject.Find("ErrorWindow(Clone)"));
	}
}
