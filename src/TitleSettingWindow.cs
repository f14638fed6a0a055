/*
 * Settings window on the title screen; when it starts it creates the settings view once and makes
 * it the root UI.
 */
using UnityEngine;

public class TitleSettingWindow : WindowUI
{

    #region Monobehaviour methods

    private void Start()
	{
		if (this.view == null)
		{
			this.view = SingletonBehaviour<UIManager>.Instance.GenerateUI<TitleSettingView>("TitleSettingView");
			this.SetRootUI(this.view);
		}		
	}
    #endregion

	private TitleSettingView view;
}
