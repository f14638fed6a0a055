/*
 * Runs the login-bonus flow. It locks UI input, waits for an asynchronous LoginBonusModel call to
 * report back, then opens a LoginBonusWindow with the right calendar view and destroys its own
 * game object. Initialize claims today's reward through LoginBonusModel.Receive. InitializeHistory
 * reads the bonus state through LoginBonusModel.Index and shows a calendar with no animation. Both
 * paths share the normal and special model fields. SetOrCreateModel fills those fields with
 * default models when given null, so later calls such as special.IsNew have an object to act on.
 */
using System.Collections;
using System.Linq;
using UniRx;
using UnityEngine;

public class LoginBonusLoadingObject : MonoBehaviour
{
  /// <summary>
  /// Never null once SetOrCreateModel has run; special defaults to a model typed SpecialLoginBonus.
  /// </summary>
  private LoginBonusModel normal;
  private LoginBonusModel special;

  /// <summary>
  /// Passed on as OnDisappeared of the window opened by the receive flow; the history flow does not
  /// attach it.
  /// </summary>
  public System.Action onWindowClose;

  /// <summary>
  /// The models must be set before the coroutine starts, because ShowLoginBonusRoutine reads
  /// special to choose the view.
  /// </summary>
  public void Initialize(LoginBonusModel normalModel, LoginBonusModel specialModel)
  {
    SetOrCreateModel(normalModel, specialModel);

    // This Normal lock stays held while the reward is fetched; the routine swaps it for a
    // Transparent lock once the reward arrives.
    SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Normal);
    StartCoroutine(ShowLoginBonusRoutine());
  }

  public void InitializeHistory()
  {
    SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Normal);
    StartCoroutine(ShowHistoryRoutine());
  }

  private IEnumerator ShowLoginBonusRoutine()
  {
    // The callback flips this flag, and the loop below polls it once per frame; if the callback
    // never runs, the coroutine waits forever and the lock stays on.
    var loading = true;
    var reward = default(LoginBonusModel.Reward);
    LoginBonusModel.Receive((r) =>
    {
      loading = false;
      reward = r;
    });

    while (loading)
      yield return null;

    // The Transparent lock taken next is not released here and stays held after this object is
    // destroyed.
    SingletonBehaviour<UIManager>.Instance.Unlock();

    // ここまで戻るを制御している(Reward取得までloadingを挟んでいるので。
    SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Transparent);

    // There are three cases: a first special day shows the normal calendar and then switches to
    // the special one; a later special day shows the special calendar; anything else shows the
    // normal calendar.
    if (reward.IsSpecial)
    {
      //スペシャルの初回
      var isFirst = special.IsNew();
      if (isFirst)
      {
        var window = OpenLoginBonusWindow();
        // The normal model is passed so the normal calendar can be drawn at its own day before
        // switching to the special reward.
        window.InitializeFirstSpecial(reward, normal);
        window.OnDisappeared = onWindowClose;
      }
      //スペシャル通常
      else
      {
        var window = OpenLoginBonusWindow();
        window.OpenSpecialBonusView(reward, false);
        window.OnDisappeared = onWindowClose;
      }
    }
    else
    {
      var window = OpenLoginBonusWindow();
      window.OpenLoginBonusView(reward, false);
      window.OnDisappeared = onWindowClose;
    }

    // The window is already open, so destroying this loader ends the coroutine along with the
    // object.
    Destroy(gameObject);
  }

  private IEnumerator ShowHistoryRoutine()
  {
    var loading = true;
    LoginBonusModel.Index()
      .Subscribe(bonuses =>
      {
        loading = false;

        // Array.Find returns null when no entry of that kind exists, and SetOrCreateModel then
        // substitutes a default model.
        var n = System.Array.Find(bonuses, b => !b.IsSpecial);
        var s = System.Array.Find(bonuses, b => b.IsSpecial);
        SetOrCreateModel(n, s);
      });

    while (loading)
      yield return null;

    SingletonBehaviour<UIManager>.Instance.Unlock();

    // Example: with an active event, special.IsNew false, currentDay 7, MaxDay 7 and today
    // unreceived, the special calendar is finished, so the normal history is shown.
    var isNormal =
      !EvtLoginBonus.Exist || !EvtLoginBonus.Current.IsActive ||
      (
        // スペシャルがActiveの場合
        !special.IsNew() && // スペシャル受取済
        !(special.currentDay < EvtLoginBonus.Current.MaxDay) && // スペシャル日数到達
        special.IsUnreceivedToday
      );

    if (isNormal)
    {
      var window = OpenLoginBonusWindow();
      // isHistory true means the view skips the walk animation and the result window.
      window.OpenLoginBonusView(normal.ConvartModelToLoginBonusReward(), true);
    }
    else
    {
      var window = OpenLoginBonusWindow();
      window.OpenSpecialBonusView(special.ConvartModelToLoginBonusReward(), true);
    }

    Destroy(gameObject);
  }

  private LoginBonusWindow OpenLoginBonusWindow()
  {
    return SingletonBehaviour<UIManager>.Instance.PresentUI<LoginBonusWindow>("LoginBonusWindow");
  }

  /// <summary>
  /// Replaces null arguments with fresh models, so both fields always point to an object.
  /// </summary>
  private void SetOrCreateModel(LoginBonusModel normalModel, LoginBonusModel specialModel)
  {
    normal = normalModel;
    special = specialModel;

    if (normal == null)
      normal = new LoginBonusModel();

    if (special == null)
      special = new LoginBonusModel { loginBonusType = LoginBonusType.SpecialLoginBonus };
  }
}
