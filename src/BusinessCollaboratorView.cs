/*
 * Shows a paged list of business helpers, in one of two modes picked by two toggles: helpers of
 * the player, or helpers the player gave to friends. Turning a toggle on, or paging, calls
 * SetupView. SetupView locks the buttons, shows a loading icon and requests one page from
 * BusinessHelperModel. The reply goes to GenerateContents, which rebuilds the grid, updates the
 * pager and removes the icon. Each row's rank comes from the helper counts collected so far in the
 * current mode.
 */
using UnityEngine;

public class BusinessCollaboratorView : BaseUI
{
    [SerializeField]
    private UIToggle cooperatedToggle;

    [SerializeField]
    private UIToggle beenCooperatedToggle;

    [SerializeField]
    private GameObject loading;

    [SerializeField]
    private UILabel totalingLabel;

    [SerializeField]
    private PagerItem pager;

    [SerializeField]
    private UIButton prevButton;

    [SerializeField]
    private UIButton nextButton;

    [SerializeField]
    private Prefab itemPrefab;

    [SerializeField]
    private UIGrid grid;

    [SerializeField]
    private UIScrollView scrollView;

    [SerializeField]
    private UILabel pagerLabel;

    /// <summary>
    /// Starts as MyHelper, the enum's zero value, but nothing is requested until a toggle turns on
    /// and calls SetupView.
    /// </summary>
    private Mode currentMode;

    private int currentPage = 1;

    private int maxPage = 1;

    /// <summary>
    /// rankingIds and rankingNumbers are parallel lists holding one count per distinct player id
    /// seen in the current mode. They persist across page loads and are cleared only when a mode
    /// toggle turns on.
    /// </summary>
    private System.Collections.Generic.List<int> rankingIds = new System.Collections.Generic.List<int>();

    private System.Collections.Generic.List<int> rankingNumbers = new System.Collections.Generic.List<int>();

    private void Start()
    {
        // The pager passes the page it wants; the handlers clamp that page and reload.
        pager.onNextPage = OnNextButtonClick;
        pager.onPrevPage = OnPrevButtonClick;
    }

    private void LoadStart()
    {
        // LoadEnd runs first so an icon left from an earlier load is removed before a new one is
        // copied in. The buttons stay locked until GenerateContents calls LoadEnd.
        LoadEnd();
        LockButtons();
        LoadingIcon loadingIcon = SingletonBehaviour<UIManager>.Instance.CopyLoadingIconTo(loading, MainPanel.depth + 1);
        loadingIcon.Adjust();
    }

    private void LoadEnd()
    {
        Util.DeleteAllChildren(loading.transform);
        UnlockButtons();
    }

    private void InstantiateItem(int number, int count, PlayerModel player)
    {
        GameObject gameObject = Util.InstantiateTo(grid.gameObject, itemPrefab);
        BusinessCollaboratorItem component = gameObject.GetComponent<BusinessCollaboratorItem>();
        gameObject.name = string.Format("item{0:000}", number);
        if (!rankingIds.Contains(player.id.Value))
        {
            rankingNumbers.Add(count);
            rankingIds.Add(player.id.Value);
        }

        // Rank is one plus the number of recorded counts strictly greater than this one, so ties
        // share a rank: with counts 10, 8, 8 and 5, both 8s get rank 2 and the 5 gets rank 4.
        int rank = rankingNumbers.FindAll((int num) => num > count).Count + 1;
        component.Initialize(rank, count, player);
        grid.repositionNow = true;
    }

    public void OnBeenCooperatedToggleValueChange()
    {
        if (beenCooperatedToggle.value)
        {
            currentMode = Mode.FriendHelper;
            currentPage = 1;
            rankingNumbers.Clear();
            rankingIds.Clear();
            SetupView();
        }
    }

    public void OnCooperatedToggleValueChange()
    {
        if (cooperatedToggle.value)
        {
            currentMode = Mode.MyHelper;
            currentPage = 1;
            rankingNumbers.Clear();
            rankingIds.Clear();
            SetupView();
        }
    }

    public void OnPrevButtonClick(int page)
    {
        // Clamps to page 1 at the low end; OnNextButtonClick clamps to maxPage at the high end.
        currentPage = Mathf.Max(1, page);
        SetupView();
    }

    public void OnNextButtonClick(int page)
    {
        currentPage = Mathf.Min(maxPage, page);
        SetupView();
    }

    private void SetupView()
    {
        LoadStart();
        if (currentMode == Mode.FriendHelper)
        {
            BusinessHelperModel.FriendHelper(currentPage, helper => GenerateContents(helper));
        }
        else
        {
            BusinessHelperModel.MyHelper(currentPage, helper => GenerateContents(helper));
        }
    }

    private void GenerateContents(BusinessHelperModel helper)
    {
        // The reply arrives asynchronously, so the view may already be gone; nothing is touched
        // then.
        if (!AlreadyDestroyed())
        {
            if (helper.helpers.Count > 0)
            {
                totalingLabel.gameObject.SetActive(false);
            }
            else
            {
                totalingLabel.gameObject.SetActive(true);
                if (currentMode == Mode.FriendHelper)
                {
                    totalingLabel.text = Localization.Get("BusinessCollaboratorView.FriendHelpers.Empty.Message");
                }
                else
                {
                    totalingLabel.text = Localization.Get("BusinessCollaboratorView.MyHelpers.Empty.Message");
                }
            }
            Util.DeleteAllChildren(grid.transform);
            // The server's max and current page overwrite the local fields before the rows are
            // built.
            SetupPager(helper.max, helper.current);
            int num = 1;
            foreach (BusinessHelperModel.Helper helper2 in helper.helpers)
            {
                // Numbers rows across pages as if each page holds ten: the 2nd helper on page 3
                // gets 2 + (3 - 1) * 10 = 22 and is named item022.
                InstantiateItem((num + (helper.current - 1) * 10), helper2.count, helper2.player);
                num++;
            }
            grid.Reposition();
            scrollView.ResetPosition();
            LoadEnd();
        }
    }

    private void SetupPager(int maxPage, int currentPage)
    {
        this.maxPage = maxPage;
        this.currentPage = currentPage;
        pager.Initialize(currentPage, maxPage);
    }

    private enum Mode
    {
        MyHelper = 0,
        FriendHelper = 1,
    }
}
