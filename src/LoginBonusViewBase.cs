/*
 * Shared base for the normal and special calendar views. A subclass first calls SetField with a
 * reward list, a butler message and a balloon, then Initialize. Initialize builds a UITable row: a
 * start cell, one LoginBonusItem per reward, and a butler cell. It then scrolls to the current day
 * and places the maid. BeginAnimation waits for OnAppear, walks the maid one step right with a
 * tween, poses her, and then runs a callback, usually OpenResultWindow. When that result window
 * closes, the reward is credited, a homing icon is launched and the day cell is greyed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;

public abstract class LoginBonusViewBase : BaseUI
{
  /// <summary>
  /// Width of one day cell, used for both the maid offset and the scroll position.
  /// </summary>
  private const int cellWidth = 116;
  private const float moveMaidPosX = 70;                              //移動後のMaid位置を指定
  private const int facilityReapUIPanelDepth = 580;
  private const string typeCostumePattern = "CostumePattern";
  [SerializeField]
  private Prefab itemPrefab;
  [SerializeField]
  private Prefab startItemPrefab;
  [SerializeField]
  private Prefab butlerItemPrefab;
  [SerializeField]
  private UITable table;
  [SerializeField]
  private UIScrollView scrollView;
  [SerializeField]
  private TweenPosition tweenMaidPosition;
  [SerializeField]
  private UIAvatarView maidAvarar;

  [SerializeField]
  protected GameObject maidMessageBalloon;
  [SerializeField]
  private UISprite floorSprite;

  private LoginBonusModel.Reward reward;

  protected List<LoginBonusRewardBase> rwdDataList;
  protected List<LoginBonusItem> bonusItems = new List<LoginBonusItem>();
  private string butlerMessage;
  private GameObject popupMaidBalloon;
  /// <summary>
  /// Set by OnAppear; StartAnimationRoutine waits for it.
  /// </summary>
  private bool appeared;

  protected override void OnAppear()
  {
    base.OnAppear();
    appeared = true;
  }

  public virtual void Initialize(LoginBonusModel.Reward reward, bool isHistory)
  {
    this.reward = reward;
    UpdateView(isHistory);
  }

  protected void SetField(List<LoginBonusRewardBase> rwdList, string butlerText, GameObject maidBalloon)
  {
    rwdDataList = rwdList;
    // Sorts the passed list in place by dayNumber.
    rwdDataList.Sort((a, b) => a.dayNumber.CompareTo(b.dayNumber));
    butlerMessage = butlerText;
    popupMaidBalloon = maidBalloon;
  }

  protected void BeginAnimation(Action onEnd)
  {
    StartCoroutine(StartAnimationRoutine(onEnd));
  }

  /// <summary>
  /// The order matters: the table is laid out before the bounds-based scroll and floor width are
  /// read, and then the table is destroyed so it no longer repositions the cells.
  /// </summary>
  private void SetupScrollView(int index)
  {
    table.Reposition();
    scrollView.ResetPosition();
    SetScrollViewPosition(index);
    ResizeFloorSprite();
    Destroy(table);
  }

  private void UpdateView(bool isHistory)
  {
    GenerateItems();

    float offsetX = 0;
    int recentDayNumber;
    // In a history view, today's cell is shown as collected, the maid is placed where the walk
    // would end, and the scroll target moves one day further.
    if (isHistory)
    {
      var repeatItem = bonusItems.Find(b => b.DayNumber == reward.currentDay);
      if (repeatItem != null)
      {
        repeatItem.SetActiveRewardItem(false, true);
      }
      offsetX = moveMaidPosX;
      recentDayNumber = reward.currentDay + 1;
    }
    else
    {
      recentDayNumber = reward.currentDay;
    }

    SetupScrollView(recentDayNumber);
    SetMaidView(reward.currentDay, offsetX);
  }

  private void ResizeFloorSprite()
  {
    floorSprite.width = (int)scrollView.bounds.size.x;
  }

  private void SetMaidView(int index, float offset)
  {
    maidAvarar.Initialize(AvatarModel.Dummy.Maid, true, AnimationStatus.Idle);

    Vector3 localPosition = tweenMaidPosition.transform.localPosition;
    // Example: index 5 moves the maid 116 * 4 = 464 plus the offset; an index of 0 or 1 adds only
    // the offset.
    localPosition.x += cellWidth * Mathf.Clamp(index - 1, 0, int.MaxValue) + offset;
    tweenMaidPosition.transform.localPosition = localPosition;
  }

  /// <summary>
  /// セル位置からScrollViewの移動量を計算してセット
  /// </summary>
  /// <param name="index">セル番号</param>
  private void SetScrollViewPosition(int index)
  {
    // Example: day 5 with a bounds width of 2000 gives cellPos 464 and scrollWidth 1230, so the
    // drag amount is about 0.377.
    float cellPos = cellWidth * Mathf.Clamp(index - 1, 0, int.MaxValue);

    float uint_part = 770;
    float scrollWidth = scrollView.bounds.size.x - uint_part;
    float scrollBarOffset = cellPos / scrollWidth;

    scrollView.SetDragAmount(scrollBarOffset, 0f, false);
  }

  private void GenerateItems()
  {
    Util.DeleteAllChildren(table.transform);
    InstantiateStartItem();
    GenerateRewardItems();
    InstantiateButlerItem(butlerMessage);
  }

  private void GenerateRewardItems()
  {
    bonusItems.Clear(); //コールドスリープからのレジューム時に残存しないように
    foreach (LoginBonusRewardBase rwdData in rwdDataList)
    {
      InstantiateRewardItem(rwdData);
    }
  }

  private void InstantiateStartItem()
  {
    var item = Util.InstantiateTo(table.gameObject, startItemPrefab);
    // The start cell, reward cells and butler cell get zero-padded names (item0000, item{day:000},
    // item9999), so name order follows cell order.
    item.name = string.Format("item{0:0000}", 0);
  }

  private void InstantiateButlerItem(string message)
  {
    var item = Util.InstantiateTo(table.gameObject, butlerItemPrefab);
    item.name = string.Format("item{0:000}", 9999);
    LoginBonusButlerItem btlItem = item.GetComponent<LoginBonusButlerItem>();
    // Drawn one depth above the scroll view's panel.
    btlItem.Initialize(message, AnimationStatus.Idle, scrollView.panel.depth + 1);
    btlItem.PlayPoseButler();
  }

  private void InstantiateRewardItem(LoginBonusRewardBase rwdData)
  {
    var item = Util.InstantiateTo(table.gameObject, itemPrefab);
    item.name = string.Format("item{0:000}", rwdData.dayNumber);
    LoginBonusItem bonusitem = item.GetComponent<LoginBonusItem>();
    bonusitem.Initialize(rwdData, reward.currentDay);

    bonusItems.Add(bonusitem);
  }

  /// <summary>
  /// The timing is a 0.5 second pause, then the walk, then the pose, then one more second before
  /// the callback.
  /// </summary>
  private IEnumerator StartAnimationRoutine(Action onEnd)
  {
    while (!appeared)
      yield return null;

    yield return new WaitForSeconds(0.5f);

    PlayWalkMaid();
    // The loop ends only when OnTweenPositionEnd disables the tween.
    while (tweenMaidPosition.enabled)
      yield return null;
    PlayPoseMaid();

    yield return new WaitForSeconds(1f);
    onEnd();
  }

  protected void OpenResultWindow()
  {
    var currentRwd = rwdDataList.Find(e => e.dayNumber == reward.currentDay);

    var window = SingletonBehaviour<UIManager>.Instance.PresentUI<LoginBonusResultWindow>("LoginBonusResultWindow");
    window.Initialize(currentRwd, reward.loginBonusType);
    // When the popup closes, this releases the loader's lock, hides the balloon, idles the maid,
    // grants the reward and greys out that day's cell.
    window.OnDisappeared = () =>
    {
      SingletonBehaviour<UIManager>.Instance.Unlock();
      maidMessageBalloon.SetActive(false);
      maidAvarar.Control.AnimationChange(AnimationStatus.Idle);
      GainAndHomingItem(currentRwd);
      var gainRewardItem = bonusItems.Find(b => b.DayNumber == currentRwd.dayNumber);
      gainRewardItem.SetActiveRewardItem(false, true);
    };
  }

  private void PlayWalkMaid()
  {
    maidAvarar.Control.AnimationChange(AnimationStatus.Walk);
    StartMoveMaid();
  }

  private void StartMoveMaid()
  {
    var currentPos = tweenMaidPosition.gameObject.transform.localPosition;
    tweenMaidPosition.from = currentPos;
    tweenMaidPosition.to = currentPos + new Vector3(moveMaidPosX, 0, 0);
    tweenMaidPosition.enabled = true;
  }

  private void PlayPoseMaid()
  {
    maidAvarar.Control.AnimationChange(AnimationStatus.FacilityAction, "LoginBonusMaid");
    popupMaidBalloon.SetActive(true);
  }

  private void GainAndHomingItem(LoginBonusRewardBase rwdData)
  {
    // Updates the local user state or inventory, and launches the icon from the origin.
    HomingIcon icon = null;
    Vector3 startPos = Vector3.zero;

    switch (rwdData.rewardCategory)
    {
      case LoginBonusRewardCategory.Money:
        SingletonBehaviour<GameController>.Instance.User.Money += rwdData.amount;
        icon = SingletonBehaviour<IconLauncher>.Instance.CreateHomingMoneyIcon(startPos, rwdData.amount);
        break;
      case LoginBonusRewardCategory.Crystal:
        SingletonBehaviour<GameController>.Instance.User.Crystal += rwdData.amount;
        icon = SingletonBehaviour<IconLauncher>.Instance.CreateHomingCrystalIcon(startPos, rwdData.amount);
        break;
      case LoginBonusRewardCategory.Item:
        var mstItem = MstItem.FindByID(rwdData.rewardId.Value);
        var isCostume = mstItem.type.IndexOf(typeCostumePattern) > -1;
        if (isCostume)
          icon = IngameController.Instance.ObtainCostumePatternWithHomingIcon(mstItem, rwdData.amount, startPos);
        else
          icon = IngameController.Instance.ObtainItemWithHomingIcon(mstItem, rwdData.amount, startPos);
        break;
      case LoginBonusRewardCategory.Facility:
        // Every facility in the reward is added, but only one homing icon is made, for the reward
        // data's facility id.
        foreach (FacilityModel model in reward.facilities)
        {
          SingletonBehaviour<FacilityManager>.Instance.AddPresentDecoration(model);
        }

        {
          var mstShop = MstShop.FindByFacilityID(rwdData.rewardId.Value);
          icon = SingletonBehaviour<IconLauncher>
            .Instance
            .CreateHomingDecorationIcon(startPos, mstShop.imagePath, rwdData.amount);
          ShopStorage.Record(mstShop);
          IngameController.Instance.IngameUIRoot.Shop.UpdateMenuItem();
        }
        break;
      case LoginBonusRewardCategory.Costume:
        var mstCostume = MstCostume.FindByID(rwdData.rewardId.Value);
        icon = IngameController.Instance.ObtainCostumeWithHomingIcon(mstCostume, rwdData.rewardSubId.Value, rwdData.amount, startPos);
        break;
      default:
        Debug.Log("Category not found.");
        break;
    }
    // An unknown category leaves icon null, so no effect is attached.
    if (icon != null)
    {
      SetHomingEffect(icon);
    }
  }

  private void SetHomingEffect(HomingIcon icon)
  {
    // Raises the icon's panel to depth 580 and attaches a follow effect as a child.
    icon.FacilityPanel.depth = facilityReapUIPanelDepth;
    Util.InstantiateTo(icon.gameObject, SingletonBehaviour<SharedPrefab>.Instance.Find("UIEffFollow"));
  }

  public void OnTweenPositionEnd()
  {
    tweenMaidPosition.enabled = false;
  }

  /// <summary>
  /// Bound to a scroll bar press; turns the horizontal scroll bar back on if it was off.
  /// </summary>
  public void OnPressScrollBar()
  {
    if (!scrollView.horizontalScrollBar.enabled)
    {
      scrollView.horizontalScrollBar.enabled = true;
    }
  }
}
