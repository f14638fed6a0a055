/*
 * Shows a paged list of the recipes a facility can make, along with the assigned avatar and its
 * available workload; ItemChooseContent handles dragging each entry. Initialize filters recipes by
 * user level, sorts them, builds one pager indicator per page and one content per recipe, then
 * shows page 0. Content callbacks let the dialog track the dragged entry, toggle camera steering,
 * hide its main panel once a slot is used, and close without animation on release. Close restores
 * the camera drag mode and stops any drag still in progress before firing OnClose.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// アイテム選択ダイアログ
/// Widget順序
/// MainPanel
/// BgLayer
/// GUIAvatar
/// EffectLayer
/// PickDefautLayer
/// DragObjectRoot
/// </summary>
public class ItemChooseDialog : ToolTipUI
{
    #region - Variable -

    /// <summary>
    /// Avatarを放り込むwidgetの深度値
    /// </summary>
    private const int avatarDepth = 310;

    /// <summary>
    /// Itemで呼び出した設備
    /// </summary>
    private UtilityFacility facility;

    /// <summary>
    /// 選択できるレシピ
    /// </summary>
    private List<MstItemRecipe> mstRecipes;

    /// <summary>
    /// RecipeContentにSetするアバター
    /// </summary>
    private AvatarModel avatar;

    /// <summary>
    /// 現在のページ
    /// </summary>
    private int currentPage;

    /// <summary>
    /// 1ページに表示するレシピの数
    /// </summary>
    [SerializeField]
    private int countPerPage = 4;

    /// <summary>
    /// Set by OnDragStart and cleared on reset or release, so that Close knows whether a drag must
    /// still be stopped.
    /// </summary>
    private ItemChooseContent currentDrag;

    /// <summary>
    /// 作成したレシピ一覧β
    /// </summary>
    private List<ItemChooseContent> itemContents = new List<ItemChooseContent>();

    /// <summary>
    /// 作成したページャー
    /// </summary>
    private List<Pager> pagers = new List<Pager>();

    /// <summary>
    /// Itemの入った登録Prefab
    /// </summary>
    [SerializeField]
    private Prefab itemContentPrefab;

    /// <summary>
    /// Pagerの登録Prefab
    /// </summary>
    [SerializeField]
    private Prefab pagerPrefab;

    /// <summary>
    /// DragObjectを作成するパネル
    /// </summary>
    [SerializeField]
    private UIPanel dragObjectRootPanel;

    /// <summary>
    /// ページ送りボタン
    /// </summary>
    [SerializeField]
    private UIButton pagerButton;

    /// <summary>
    /// 作成したアイテムをレポジションするグリッド
    /// </summary>
    [SerializeField]
    private UIGrid grid;

    /// <summary>
    /// 作成したページャーをレポジションするグリッド
    /// </summary>
    [SerializeField]
    private UIGrid pagerGrid;

    /// <summary>
    /// アバターを投下するオブジェクト
    /// </summary>
    [SerializeField]
    private GameObject NGUIAvatar;

    /// <summary>
    /// 作業者の体力を表示するラベル
    /// </summary>
    [SerializeField]
    private UILabel avatarPhysicalLabel;

    /// <summary>
    /// NEWマーク
    /// </summary>
    [SerializeField]
    private GameObject newIcon;

    /// <summary>
    /// 閉じた時呼ばれる
    /// </summary>
    public System.Action OnClose;

    #endregion

    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="facility">施設</param>
    /// <param name="target">追従させる座標</param>
    public void Initialize(UtilityFacility facility, MstItemRecipe[] mstItemRecipes, AvatarModel avatar, Transform target, Vector3 offset)
    {
        base.Initialize(target, offset);

        this.facility = facility;
        // A copy, so the filtering and sorting below leave the caller's array untouched.
        mstRecipes = new List<MstItemRecipe>(mstItemRecipes);
        this.avatar = avatar;

        // avatar の作成
        var awm = SingletonBehaviour<AvatarManager>.Instance;
        // The avatar widget is placed inside NGUIAvatar at avatarDepth.
        var control = awm.AcquireNGUIAvatar(avatar, NGUIAvatar, avatarDepth);
        control.AnimationSync(avatar); // 移動中状態を一致させるのに同期しておく

        // 体力の表示
        int physical = 0;
        physical = avatar.AvailableWorkload();
        avatarPhysicalLabel.text = physical.ToString();

        // レベルの小さいものから作り始める
        mstRecipes.RemoveAll((r) => SingletonBehaviour<GameController>.Instance.User.Level < r.requiredLevel);

        // The sort key is requiredLevel*1000 + id, which orders by level and then by id while ids
        // stay below 1000. For example, level 1 id 900 gives 1900 and sorts before level 2 id 5 at
        // 2005.
        mstRecipes.Sort((l, r) =>
            (l.requiredLevel * 1000 + l.id) - (r.requiredLevel * 1000 + r.id)
        );

        // 作ったレシピをもとにPagerに登録するPrefabの数を決める
        int pagerNum = mstRecipes.Count / countPerPage;
        // Ceiling division: 9 recipes at 4 per page give 2 full pages plus 1, so 3 pagers; 0
        // recipes give none.
        if (mstRecipes.Count % countPerPage != 0)
        {
            pagerNum++;
        }

        // Pagerの作成
        for (int i = 0; i < pagerNum; i++)
        {
            var pagerObj = Util.InstantiateTo(pagerGrid.gameObject, pagerPrefab);
            this.pagers.Add(pagerObj.GetComponent<Pager>());
            pagerObj.name = string.Format("{0:0000}", i);
        }

        //Pagerが1つしかない場合は消す
        if (pagers.Count <= 1)
        {
            // With a single page or none there is nothing to page to, so the button and
            // indicators are hidden.
            pagerButton.gameObject.SetActive(false);
            pagerGrid.gameObject.SetActive(false);
        }

        // ページ分のレシピ作成
        InstantiatePageContents();

        // ページを更新
        UpdatePageContents(0);
    }

    /// <summary>
    /// Puts the drag root one depth above the main panel, so dragged entries draw over the dialog.
    /// </summary>
    private void Start()
    {
        // DragObjectRootのdepthを動的に変更
        this.dragObjectRootPanel.depth = this.mainPanel.depth + 1;
    }

    #region - 初期化系メソッド -

    /// <summary>
    /// アイテムを扱うContent作成
    /// </summary>
    private void InstantiatePageContents()
    {
        foreach (MstItemRecipe r in mstRecipes)
        {
            // gridを親としてContentのgameobjectを作成
            var contentObj = Util.InstantiateTo(grid.gameObject, itemContentPrefab);
            ItemChooseContent content = contentObj.GetComponent<ItemChooseContent>();
            // Named from level and id; for example, level 3 recipe 12 becomes 0003_0012.
            content.name = string.Format("{0:0000}_{1:0000}", r.requiredLevel, r.id);

            // Each content gets the main panel as its cancel surface and routes its drag events to
            // the handlers below.
            content.Initialize(this.facility, r, this.avatar, this.mainPanel);
            content.OnFieldDrop = this.OnFieldDrop;
            content.OnDragStart = this.OnDragStart;
            content.OnDragReset = this.OnDragReset;
            content.OnRelease = this.OnItemRelease;
            content.OnSelected = this.OnSelected;

            itemContents.Add(content);
        }
    }

    /// <summary>
    /// Contentのアクティブ操作
    /// pageから割り出した記事番号に紐づくアイテムをアクティブにする
    /// </summary>
    /// <param name="page"></param>
    private void UpdatePageContents(int page)
    {
        // この関数によってactiveステートが変更されたオブジェクトがReposition対象になる
        for (int i = 0; i < mstRecipes.Count; i++)
        {
            // Index i is shown when it falls inside the page's window; with 4 per page, page 1
            // shows indices 4 through 7. itemContents lines up with mstRecipes because both are
            // built from the same sorted list.
            bool active = page * countPerPage <= i && i < (page + 1) * countPerPage;
            itemContents[i].gameObject.SetActive(active);
        }

        this.currentPage = page;
        this.grid.Reposition();

        for (int i = 0; i < pagers.Count; i++)
        {
            // Only the indicator of the current page is lit.
            pagers[i].Active = this.currentPage == i;
        }

        // このページ以降にnewiconが必要な場合newiconを有効にする
        UpdateNewIcon();
    }

    /// <summary>
    /// Lights the NEW mark when any recipe on a later page is new. On the last page the loop has
    /// nothing to scan, so the mark is hidden.
    /// </summary>
    private void UpdateNewIcon()
    {
        bool requireNewIcon = false;
        for (int i = (this.currentPage + 1) * this.countPerPage; i < this.mstRecipes.Count; i++)
        {
            if (RecipeStorage.IsNewRecipe(this.mstRecipes[i]))
            {
                requireNewIcon = true;
                break;
            }
        }
        if (this.newIcon != null)
        {
            this.newIcon.SetActive(requireNewIcon);
        }
    }

    #endregion

    #region - ボタンやページャーアクション -

    /// <summary>
    /// ページャー操作
    /// </summary>
    public void OnPagerButton()
    {
        if (pagers.Count == 0) return;
        // Advances one page and wraps: with 3 pagers, page 2 goes back to 0. The guard above
        // avoids a modulo by zero.
        UpdatePageContents((this.currentPage + 1) % pagers.Count);
    }

    #endregion

    #region - Client Method -

    // ドラッグしてるitemがボタンなどにドロップされた時
    private void OnFieldDrop(ItemChooseContent content)
    {
    }

    /// <summary>
    /// ドラッグスタート
    /// </summary>
    private void OnDragStart(ItemChooseContent content)
    {
        this.currentDrag = content;

        //ドラッグスタートしたらカメラのステア入力を無効にする
        SingletonBehaviour<IngameCamera>.Instance.SetSteer(false);
    }

    /// <summary>
    /// ドラッグリセット
    /// </summary>
    private void OnDragReset(ItemChooseContent content)
    {
        this.currentDrag = null;

        //ドラッグリセットしたらカメラのステア入力を有効にする
        SingletonBehaviour<IngameCamera>.Instance.SetSteer(true);
    }

    /// <summary>
    /// アイテム選択
    /// </summary>
    /// <param name="content"></param>
    private void OnSelected(ItemChooseContent content)
    {
        // gui 隠して野菜がよく見えるようにする
        if (this.mainPanel.gameObject.activeSelf)
        {
            // The active check means only the first selection hides the panel and switches the
            // camera; later selections change nothing.
            this.mainPanel.gameObject.SetActive(false);

            //野菜を置くカメラモードを起動
            SingletonBehaviour<IngameCamera>.Instance.IntoFingerPointMode();
        }
    }

    /// <summary>
    /// ドロップ終了(仮)
    /// </summary>
    /// <param name="content"></param>
    private void OnItemRelease(ItemChooseContent content)
    {
        // currentDrag is cleared only after Close, so Close still sees the released entry and
        // stops its drag.
        Close(false); // 閉じるアニメーションはいらない

        this.currentDrag = null;
    }

    #endregion

    #region - Override Methodds

    /// <summary>
    /// The camera mode is restored first, then a drag that is still held is stopped before the base
    /// close and OnClose run.
    /// </summary>
    public override void Close(bool animation)
    {
        //Itemドラッグ終了時にカメラのDragモードに戻す
        SingletonBehaviour<IngameCamera>.Instance.IntoDragMode();

        //ちゃんと渡ってないでドラッグし続けてるせいで野菜から手を離すと50と75の品質の作物が等倍収穫できてしまうバグ修正
        if (this.currentDrag != null)
        {
        	this.currentDrag.StopDragging(null);
        }

        base.Close(animation);

        // onclose を発火させる
        if (OnClose != null)
        {
            OnClose();
        }
    }

    #endregion
}
