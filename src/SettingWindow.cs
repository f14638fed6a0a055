/// <summary>
/// Creates the settings view once on Start and sets it as the window's root UI.
/// </summary>
public class SettingWindow : WindowUI
{
	SettingView    listView = null;

	// Use this for initialization
	void Start () {

		if( listView == null )
		{
			listView = SingletonBehaviour<UIManager>.Instance.GenerateUI<SettingView>("SettingView");
			this.SetRootUI(listView);
		}
		
	}
}
