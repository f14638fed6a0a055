/*
 * Fetches the announcement list from the server as an observable, and exposes flags that tell
 * which optional attachments an announcement carries.
 */
using UniRx;

public class AnnouncementModel : BaseModel
{
    #region Properties
    public string message;
    public GameTime startAt;
    public GameTime endAt;
    public string imagePath;
    public string htmlLink;
    public bool eventFlg;
    public string eventUrl;
    #endregion Properties

    static readonly string ApiPath = "/api/announcements";

    public static IObservable<AnnouncementModel[]> Index()
    {
        // Each subscription sends its own request and, on success, emits the parsed array once and
        // then completes. Disposable.Empty means unsubscribing does not stop a request that has
        // already been sent.
        return Observable.Create<AnnouncementModel[]>(observer =>
        {
            System.Action<AnnouncementModel[]> onSuccess = models =>
            {
                observer.OnNext(models);
                observer.OnCompleted();
            };

            Net.HTTP.GetAndParse<AnnouncementModel[]>(ApiPath, null, onSuccess);

            return Disposable.Empty;
        });
    }

    #region Public Functions

    /// <summary>
    /// A null or empty path or link counts as absent.
    /// </summary>
    public bool IsAttachedImage { get { return !string.IsNullOrEmpty(imagePath); } }
    public bool IsAttachedLink { get { return !string.IsNullOrEmpty(htmlLink); } }
    public bool IsAttachedEventLink { get { return !string.IsNullOrEmpty(eventUrl); } }

    #endregion Public Functions
}
