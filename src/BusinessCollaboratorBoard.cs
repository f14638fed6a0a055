/// <summary>
/// 協力者評価の告知板
/// </summary>
public class BusinessCollaboratorBoard : BusinessBase
{
    BusinessCollaboratorWindow window;


    public BusinessCollaboratorBoard() { }


    public override void Start()
    {
        base.Start();
        // Visible only while a business event exists and is displayed; Exist is checked before
        // Current is read.
        this.gameObject.SetActive(
            EvtBusiness.Exist &&
            EvtBusiness.Current.IsDisplay);
    }


    protected override void ShowWindow()
    {
        // While a window reference is held, tapping starts no new tutorial or window.
        if (window == null)
        {
            InsertTutorial(
                () => {
                    window = SingletonBehaviour<UIManager>.Instance.PresentUI<BusinessCollaboratorWindow>("BusinessCollaboratorWindow");
                    window.Initialize();
                }
            );
        }
    }
}
