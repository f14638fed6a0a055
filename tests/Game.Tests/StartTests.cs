using UnityEngine;
using Xunit;

// Job A1: the Title scene's Start button signs in and loads the player's first scene.
public class StartTests
{
	[Fact]
	public void NewPlayerStartsInThePrologueWithTheTermsOfService()
	{
		Assert.True(Play.Login("new", "Prologue"));

		Assert.True(Play.Until(() => GameObject.Find("TOSWindow(Clone)") != null));
		Assert.False(SingletonBehaviour<GameController>.Instance.IsError);
	}
}
