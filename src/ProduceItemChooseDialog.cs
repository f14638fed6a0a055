/*
 * Tooltip dialog for choosing a recipe to produce at a facility by dragging it onto a slot.
 * Initialize filters recipes by user level, sorts them, builds one content per recipe plus pager
 * controls, shows page 0 and starts InitializeProduce. InitializeProduce lays out busy slots by
 * start time, then as many waiting slots as the avatar's available workload allows. A drop on a
 * ProduceStock reaches OnItemRelease, which fills the first waiting slot and refreshes the stock
 * view, workload label and recipe record. In a tutorial only the first slot object is built, and a
 * successful start closes the dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ProduceItemChooseDialog : ToolTipUI {
    /// <summary>
    /// Render depth passed when the NGUI avatar preview is acquired.
    /// </summary>
    private const int avatarDepth = 310;

    [SerializeField]
    private int countPerPage = 4;

    [SerializeField]
    private GameObject detailRoot;

	[SerializeField] private Prefab itemContentPrefab;

	[SerializeField] private Prefab pagerPrefab;

    [SerializeField]
    private UIPanel dragObjectRootPanel;

	[SerializeField] private UIButton pagerButton;

	[SerializeField] private UIGrid grid;

	[SerializeField] private UIGrid pagerGrid;

    [SerializeField]
    private GameObject NGUIAvatar;

    [SerializeField]
    private UILabel avatarPhysicalLabel;

	[SerializeField] private Prefab produceStockPrefab;

	[SerializeField] private UIGrid produceGrid;

	[SerializeField] private Prefab detailUIPrefab;

	[SerializeField] private GameObject newIcon;

    private List<MstItemRecipe> mstRecipes;

    private AvatarModel avatar;

    private List<ProduceItemContent> itemContents = new List<ProduceItemContent>();

    private List<Pager> pagers = new List<Pager>();

    /// <summary>
    /// Index of the shown page; UpdatePageContents sets it, and the pager states and the new icon
    /// follow it.
    /// </summary>
    private int currentPage = 0;

    private List<ProduceStock> produceStocks = new List<ProduceStock>();

    private List<FacilitySlot> slots;

    private ProduceDetailUI detail;

    /// <summary>
    /// The content being dragged, kept so Close can stop its drag.
    /// </summary>
    private ProduceItemContent currentDrag;

    public Action OnClose;

    private void Start() {}

	public void Initialize(UtilityFacility facility, MstItemRecipe[] mstItemRecipes, AvatarModel avatar, List<FacilitySlot> slots)
    {
		Initialize(facility.transform, facility.ToolTipPosition());

        IsPermittedCloseWhenUIOpen = false;
        
        mstRecipes = new List<MstItemRecipe>(mstItemRecipes);

		this.avatar = avatar;

		this.slots = slots;

		NGUIAvatarControl avatarControl = SingletonBehaviour<AvatarManager>.Instance.AcquireNGUIAvatar(avatar, NGUIAvatar, avatarDepth, false, false);
		avatarControl.AnimationSync(avatar);

		UpdateAvatarPhysicalLabel();

        // Recipes above the user's level are dropped before sorting and paging, so they get no
        // content. The sort key that follows is requiredLevel * 1000 + id, so level 2 id 15 (2015)
        // comes before level 3 id 1 (3001).
        mstRecipes.RemoveAll((MstItemRecipe r) => SingletonBehaviour<GameController>.Instance.User.Level < r.requiredLevel);

        // 20170825 マスタに出てくる順番でレシピを並び替える
        mstRecipes.Sort((MstItemRecipe l, MstItemRecipe r) => l.requiredLevel * 1000 + l.id - (r.requiredLevel * 1000 + r.id));

        // Rounds up. For example, 9 recipes at 4 per page gives 2 + 1 = 3 pages. With no recipes
        // there are 0 pagers, and the pager button is hidden as with one.
        var pageCount = mstRecipes.Count / countPerPage;
        
        if (mstRecipes.Count % countPerPage != 0) {
            pageCount++;
        }

        for (var i = 0; i < pageCount; i++) {
            var pagerInstance = Util.InstantiateTo(pagerGrid.gameObject, pagerPrefab);
            pagers.Add(pagerInstance.GetComponent<Pager>());
            // Zero-padded names such as 0000 and 0001 keep name order equal to index order.
            pagerInstance.name = string.Format("{0:0000}", i);
        }

        // A single page, or none, needs no paging controls.
        if (pagers.Count <= 1)
        {
            pagerButton.gameObject.SetActive(false);
            pagerGrid.gameObject.SetActive(false);
        }

        // Contents must exist before UpdatePageContents indexes itemContents by recipe position.
        InstantiatePageContents();
        UpdatePageContents(0);

        // Slot layout runs as a coroutine so it can wait a frame before building.
        StartCoroutine(InitializeProduce());
    }

    public IEnumerator InitializeProduce() {
        // Clearing the list and the grid lets repeated calls rebuild the slots instead of adding
        // to them.
        produceStocks.Clear();

        Util.DeleteAllChildren(produceGrid.transform);

        // Even a zero-second wait suspends the coroutine until a later frame before the slots are
        // built.
        yield return new WaitForSeconds(0.0f);

        // Busy slots come first, earliest StartAt first, and are shown whatever the workload.
        var utilizingSlots = slots.FindAll((FacilitySlot s) => s.IsUtilizing);
        utilizingSlots.Sort(SlotSortComparison);
        var objNumber = 0;

        foreach (var slot in utilizingSlots)
        {
            CreateSlot(slot, objNumber);

            objNumber++;
        }

        // Each waiting slot shown uses one unit of workload. For example, workload 2 with three
        // waiting slots shows two of them.
        var emptySlots = slots.FindAll((FacilitySlot s) => s.IsWating);

        var availableWorkload = avatar.AvailableWorkload();
        
        foreach (var slot in emptySlots)
        {
            if (availableWorkload <= 0)
            {
                break;
            }
            
            CreateSlot(slot, objNumber);

            objNumber++;

            availableWorkload--;
        }

        produceGrid.Reposition();

        CalcBounds();
    }

    /// <summary>
    /// Orders by ascending StartAt and returns 0 for equal times. List.Sort is not stable, so slots
    /// with equal times may come in either order.
    /// </summary>
    private int SlotSortComparison(FacilitySlot slot1, FacilitySlot slot2)
    {
        if (slot1.StartAt < slot2.StartAt)
        {
            return -1;
        }
        else if (slot1.StartAt > slot2.StartAt)
        {
            return 1;
        }

        return 0;
    }

    private void CreateSlot(FacilitySlot slot, int objNumber)
    {
        // In a tutorial only objNumber 0 is built, and it gets a downward indicator moved under
        // this dialog.
        if (SingletonBehaviour<TutorialManager>.Instance.InTutorial && objNumber != 0)
        {
            return;
        }

        var produceStockInstance = Util.InstantiateTo(produceGrid.gameObject, produceStockPrefab);
        produceStockInstance.name = String.Format("{0:0000}", objNumber);

        var produceStock = produceStockInstance.GetComponent<ProduceStock>();

        produceStock.Initialize(slot);

        produceStocks.Add(produceStock);

        if (SingletonBehaviour<TutorialManager>.Instance.InTutorial)
        {
            var indicator = SingletonBehaviour<TutorialManager>.Instance.PushUIIndicator(produceStockInstance, Indicator.Direction.Down, new Vector3(0.0f, 30.0f, 0.0f));
            Util.Reparent(gameObject, indicator.gameObject);
            indicator.BaseDepth = 100;
        }
    }

    private void InitializeDetail(MstItemRecipe recipe) {
        // The detail UI is created once and then reused for later presses.
        if (detail == null) {
            var detailInstance = Util.InstantiateTo(detailRoot, detailUIPrefab);
            detail = detailInstance.GetComponent<ProduceDetailUI>();
        }

        detail.Initialize(recipe, avatar);
    }

    private void InstantiatePageContents() {
        foreach (var recipe in mstRecipes) {
            var itemContentInstance = Util.InstantiateTo(grid.gameObject, itemContentPrefab);
            var itemContent = itemContentInstance.GetComponent<ProduceItemContent>();
            itemContent.name = string.Format("{0:0000}_{1:0000}", recipe.requiredLevel, recipe.id);
            itemContent.Initialize(recipe, IsSkillOk(recipe));
            itemContent.OnItemPress = OnItemPress;
            itemContent.OnDragStart = OnItemCatch;
            itemContent.OnDragMove = OnItemDrag;
            itemContent.OnRelease = OnRelease;
            itemContent.OnStartProduce = OnItemRelease;
			if (avatar.IsButler) {
                itemContent.SetActiveItem(false);
			}

            itemContents.Add(itemContent);
        }
    }

    private void UpdatePageContents(int page) {
        for (var i = 0; i < mstRecipes.Count; i++) {
            // Page p shows indices p*countPerPage through (p+1)*countPerPage - 1. At 4 per page,
            // page 1 shows 4 to 7.
            var isActive = page * countPerPage <= i && i < (page + 1) * countPerPage;
            itemContents[i].gameObject.SetActive(isActive);
        }

        currentPage = page;

        grid.Reposition();

        for (var i = 0; i < pagers.Count; i++) {
            pagers[i].Active = (currentPage == i);
        }

        UpdateNewIcon();
    }

    private void UpdateNewIcon() {
        bool pageHasNewRecipe = false;

        // Only recipes after the current page are scanned, so the icon marks a new recipe on a
        // later page. On the last page the loop does not run, so the icon is off.
        int beginIndex = (currentPage + 1) * countPerPage;
        for (var i = beginIndex; i < mstRecipes.Count; i++) {
            if (RecipeStorage.IsNewRecipe(mstRecipes[i])) {
                pageHasNewRecipe = true;
                break;
            }
        }

        newIcon.SetActive(pageHasNewRecipe);
    }

    public void OnPagerButton() {
        // Guards the modulo below against zero pages.
        if (pagers.Count <= 0) {
            Debug.LogWarning("ページないよー.");
            return;
        }

        // Wraps around: with 3 pages, page 2 goes to page 0.
        UpdatePageContents((currentPage + 1) % pagers.Count);
    }

    private void OnItemPress(MstItemRecipe recipe) {
        // A release passes null, which hides the detail panel.
        if (recipe != null) {
            detailRoot.SetActive(true);
            InitializeDetail(recipe);
        } else {
            detailRoot.SetActive(false);
        }
    }

    private void OnItemCatch(ProduceItemContent content) {
        currentDrag = content;
        // Camera steering is off while a drag lasts and OnRelease turns it back on.
        SingletonBehaviour<IngameCamera>.Instance.SetSteer(false);
    }

    private void OnItemDrag(Vector3 delta) {
    }

    /// <summary>
    /// The target is the first ProduceStock in produceStocks whose slot is waiting, not the surface
    /// the recipe was dropped on. With no waiting slot, nothing happens.
    /// </summary>
    private void OnItemRelease(MstItemRecipe recipe)
    {
        ProduceStock tmp = null;

        foreach (var produceStock in produceStocks)
        {
            if (produceStock.Slot.IsWating)
            {
                tmp = produceStock;
                break;
            }
        }

        if (tmp == null)
        {
            return;
        }

        // Set before Utilize so the handler is in place when utilization succeeds. In a tutorial
        // it shortens the timer and unlocks the UI.
        tmp.Slot.OnUtilizeSuccess = () =>
        {
            if (SingletonBehaviour<TutorialManager>.Instance.InTutorial)
            {
                tmp.Slot.Counter.ExecuteShortenTime();
                SingletonBehaviour<UIManager>.Instance.Unlock();
            }
        };

        // When Utilize returns true, production starts at once and the tutorial advances. On the
        // callback path, production starts only when the callback gets true, and the tutorial does
        // not advance.
        var isMoneyOk = tmp.Slot.Utilize(recipe, avatar, (isUseCrystalOk) =>
        {
            if (isUseCrystalOk)
            {
                StartProduce(tmp, recipe);
            }
        });

        if (isMoneyOk)
        {
            StartProduce(tmp, recipe);
            AdvanceTutorialStep();
        }
    }

    private void AdvanceTutorialStep()
    {
        if (SingletonBehaviour<TutorialManager>.Instance.InTutorial)
        {
            // Completing the step locks input with a transparent lock and closes the dialog.
            SingletonBehaviour<TutorialManager>.Instance.CompleteOneStep();
            SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Transparent);

            Close();
        }
    }

    private void StartProduce(ProduceStock stock, MstItemRecipe recipe) {
        if (stock != null) {
            stock.UpdateDropItemView();
        }

        UpdateAvatarPhysicalLabel();

        RecipeStorage.UpdateRecord(recipe);
    }

    private void OnRelease(ProduceItemContent content) {
        currentDrag = null;
        SingletonBehaviour<IngameCamera>.Instance.SetSteer(true);
    }

    private void UpdateAvatarPhysicalLabel() {
        var workload = 0;
        workload = avatar.AvailableWorkload();
        avatarPhysicalLabel.text = workload.ToString();
    }

    private bool IsSkillOk(MstItemRecipe recipe) {
        return recipe.isSkillOk(SingletonBehaviour<AvatarManager>.Instance.Workers);
    }

    public override void Close(bool animation = true)
    {
        // An active drag is stopped before base.Close, and OnClose fires after it.
        if (currentDrag != null)
        {
            currentDrag.StopDragging();
        }

        base.Close(animation);

        if (OnClose != null)
        {
            OnClose();
        }
    }

    protected override void WillDisappear()
    {
        if (SingletonBehaviour<TutorialManager>.Instance.InTutorial)
        {
            SingletonBehaviour<TutorialManager>.Instance.PopUIIndicatorTo(1);
        }

        base.WillDisappear();
    }
}
