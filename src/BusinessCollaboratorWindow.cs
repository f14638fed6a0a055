/// <summary>
/// Hosts one BusinessCollaboratorView, created and set as root only on the first Initialize call.
/// </summary>
public class BusinessCollaboratorWindow : WindowUI
{
    private BusinessCollaboratorView view;

    public void Initialize()
    {
        if (view == null)
        {
            view = SingletonBehaviour<UIManager>.Instance.GenerateUI<BusinessCollaboratorView>("BusinessCollaboratorView");
            SetRootUI(view);
        }
    }
}
