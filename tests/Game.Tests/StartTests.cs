using UnityEngine;
using Xunit;

// The Title scene shows the banner from the asset host; its Start button signs in and loads the player's first scene.
public class StartTests
{
	[Fact]
	public void NewPlayerSeesTheBannerAndStartsInThePrologueWithTheTermsOfService()
	{
		Play.Start("new");
		var banner = Play.Field<UITexture>(SceneController.Current, "eventTexture");
		Assert.True(Play.Until(() => banner.gameObject.activeSelf && banner.mainTexture != null));

		GameObject.Find("TitleController").SendMessage("OnStartButtonClicked");
		Assert.True(Play.Until(() => Application.loadedLevelName == "Prologue" && SceneController.Current.Loaded, 30));

		Assert.True(Play.Until(() => GameObject.Find("TOSWindow(Clone)") != null));
		Assert.False(SingletonBehaviour<GameController>.Instance.IsError);
	}
}
