/// <summary>
/// Holds a collaboration event's texts, link and period; Exist and Current read
/// Evt.Instance.evtCollaboration, and IsCollaboration checks that GameTime.Now lies between startAt
/// and endAt, both inclusive.
/// </summary>
public class EvtCollaboration
{
    public string title;
    public string characterName;
    public GameTime startAt;
    public GameTime endAt;
    public string webUrl;
    public Category category;
    public string fieldMessage;
    public string menuMessage;
    public string tutorialMessage;

    public static bool Exist { get { return Evt.Instance.evtCollaboration != null; } }

    public static EvtCollaboration Current { get { return Evt.Instance.evtCollaboration; } }

    public bool IsCollaboration
    {
        get
        {
            var now = GameTime.Now;
            return startAt <= now && now <= endAt;
        }
    }

    public string HelpUrl { get { return webUrl; } }

    /// <summary>
    /// Every category except Butler uses the ribbon, so Hituji returns true.
    /// </summary>
    public bool IsUseRibbon { get { return category != Category.Butler; } }

    public enum Category
    {
        Butler = 0,
        Hituji = 1,
    }
}
