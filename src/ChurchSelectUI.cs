/*
 * A screen whose back button pops the navigation stack when one is attached.
 */
using UnityEngine;

public class ChurchSelectUI : BaseUI {

	public UILabel titleLabel;

	public void OnBackButton ()
	{
		if (this.navigation != null) {
			this.navigation.Back (true);
		}
	}
}
