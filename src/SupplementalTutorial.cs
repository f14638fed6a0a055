using UnityEngine;
using System;

/// <summary>
/// 補足チュートリアルAssetデータ
/// </summary>
[Serializable]
public class SupplementalTutorial
{
  public SupplementalTutorialModel.Categories category;
  public string asset;
  public string title;

  // ユーザが閲覧したログ
  private SupplementalTutorialModel model;
  // 進行完了時イベント
  private Action onCompleted = null;
  private BindAsset bindAsset;

  /// <summary>
  /// Resource上のAssetパス
  /// </summary>
  /// <value>The path.</value>
  public string assetPath
  {
    // For asset "Farm" this gives "Prefabs/Tutorial/Supplement/Farm".
    get { return string.Format("Prefabs/Tutorial/Supplement/{0}", asset); }
  }

  /// <summary>
  /// アセットを読み込む
  /// </summary>
  public void LoadAsset()
  {
    // Loading finishes in the callback; until then AssetIsReady is false and FindPage returns
    // null.
    SingletonBehaviour<AssetBundleLoader>.Instance.Load<BindAsset>(assetPath, ba => {
      bindAsset = ba;
    });
  }

  /// <summary>
  /// アセットを解放する
  /// </summary>
  public void UnloadAsset()
  {
    // Does nothing when nothing is loaded, so it can be called more than once.
    if (bindAsset == null)
    {
      return;
    }
    SingletonBehaviour<AssetBundleLoader>.Instance.Unload(bindAsset);
    bindAsset = null;
  }

  /// <summary>
  /// アセットが読み込み済みか
  /// </summary>
  /// <value><c>true</c> if this instance is ready; otherwise, <c>false</c>.</value>
  public bool AssetIsReady
  {
    get
    {
      return bindAsset != null;
    }
  }

  /// <summary>
  /// ページを検索する
  /// </summary>
  /// <returns>The page.</returns>
  /// <param name="name">page name.</param>
  public GameObject FindPage(string name)
  {
    if (! AssetIsReady)
    {
      return null;
    }
    return bindAsset.Get(name) as GameObject;
  }

  /// <summary>
  /// 進行完了時処理を設定 
  /// </summary>
  /// <value>The on completed.</value>
  public Action OnCompleted
  {
    set
    {
      onCompleted = value;
    }
  }

  /// <summary>
  /// 閲覧ログ
  /// </summary>
  /// <value>The model.</value>
  public SupplementalTutorialModel Model
  {
    get { return model; }
    set { model = value; }

  }

  /// <summary>
  /// 未進行かどうか
  /// </summary>
  /// <value><c>true</c> if this instance is incompleted; otherwise, <c>false</c>.</value>
  public bool IsIncompleted
  {
    // Completion is known only by an attached model, and Complete attaches one.
    get { return model == null; }
  }

  /// <summary>
  /// チュートリアル進行開始
  /// </summary>
  public bool EnterTutorial()
  {
    // Returns false without opening anything once completed.
    if (IsIncompleted)
    {
      var ui = SingletonBehaviour<UIManager>.Instance.PresentUI<SupplementTutorialWindow>("SupplementTutorialWindow");
      ui.Initialize(this);
      ui.onComplete = Complete;
      return true;
    }
    return false;
  }

  /// <summary>
  /// 状態チェック無しで、ビューのみ開く
  /// </summary>
  public void ShowOnly()
  {
    // No onComplete is wired here, so closing this view records nothing.
    var ui = SingletonBehaviour<UIManager>.Instance.PresentUI<SupplementTutorialWindow>("SupplementTutorialWindow");
    ui.Initialize(this);
  }

  /// <summary>
  /// 進行完了する
  /// </summary>
  public void Complete()
  {
    // Each call adds another entry to the user's list, even if one for this category already
    // exists.
    SupplementalTutorialModel model = new SupplementalTutorialModel();
    model.category = this.category;
    SingletonBehaviour<GameController>.Instance.User.supplementalTutorials.Add(model);
    // Set before onCompleted runs, so the callback already sees IsIncompleted as false.
    this.Model = model;
    SupplementalTutorialModel.Create(this.category, null, null);
    if (onCompleted != null)
    {
      onCompleted();
    }
  }

}

/// <summary>
/// 補足チュートリアルアクション時の初期化渡し
/// </summary>
[Serializable]
public class SupplementalTutorialActionDefaultParams
{
  /// <summary>
  /// チュートリアルのカテゴリ
  /// </summary>
  public SupplementalTutorialModel.Categories category;
  /// <summary>
  /// [Modal][Move] 初期表示位置
  /// </summary>
  public GridUV moveToPosition;
  /// <summary>
  /// [Modal][Move] 表示中アクション通し番号
  /// </summary>
  public SupplementalTutorialModel.ActionCategory actionCategory;
}
