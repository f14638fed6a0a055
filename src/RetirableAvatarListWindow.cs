/// <summary>
/// Window whose Initialize builds a RetirableAvatarListView for the given avatars once and sets it
/// as root; repeated calls do nothing while the view exists.
/// </summary>
public class RetirableAvatarListWindow : WindowUI {

	// -------------------- Field --------------------
	RetirableAvatarListView view;


	// -------------------- Initializer --------------------
	public void Initialize (AvatarCollection avatars) {
		if (view == null) {
			view = UIManager.Instance.GenerateUI<RetirableAvatarListView> ("RetirableAvatarListView");
			view.Initialize (avatars);
			SetRootUI (view);
		}
	}
}
