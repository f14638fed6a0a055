/// <summary>
/// SM『カルテの写し』ランキングボード
/// </summary>
public class BusinessRankingBoard : BusinessBase
{
    BusinessRankingWindow window;


    public BusinessRankingBoard() { }


    public override void Start()
    {
        base.Start();

        // Hidden unless a business event exists and is displayed; Current is read only after Exist
        // is true.
        this.gameObject.SetActive(
            EvtBusiness.Exist &&
            EvtBusiness.Current.IsDisplay
        );
    }


    protected override void ShowWindow()
    {
        // While a window reference is held, tapping starts no new tutorial or window.
        if (window == null)
        {
            InsertTutorial(
                () => {
                    window = SingletonBehaviour<UIManager>.Instance.PresentUI<BusinessRankingWindow>("BusinessRankingWindow");
                    window.Initialize();
                }
            );
        }
    }
}
