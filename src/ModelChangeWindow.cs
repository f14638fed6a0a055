/// <summary>
/// Creates the menu view on the first read of View, sets it as the window's root UI, and returns
/// that same instance afterward.
/// </summary>
public class ModelChangeWindow : WindowUI
{
	ModelChangeMenuView view = null;

	public ModelChangeMenuView View { 
		get {
			if ( view == null )	{
				view = SingletonBehaviour<UIManager>.Instance.GenerateUI<ModelChangeMenuView>("ModelChangeMenuView");
				this.SetRootUI(view);
			}

			return view;
		}
	}
}
