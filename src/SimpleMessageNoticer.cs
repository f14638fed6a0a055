/*
 * Queues one-line notice messages and shows them one at a time in a grid, waiting a second between
 * each and starting no new one while the grid already holds three children. Nothing is shown until
 * Activate is called; after that, Add enqueues an entry and starts a coroutine that drains the
 * queue. The outputNow flag keeps that coroutine from being started twice. Each shown message's
 * finish callback repositions the grid and calls ShowQueue again, which resumes draining after the
 * loop stopped on a full grid.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// MEMO
// 「Rider、スキル取得」などのひとことメッセージを差し込む
public class SimpleMessageNoticer : SingletonBehaviour<SimpleMessageNoticer> {
  private const int maxDispCount = 3;
  private const float waitForGenerate = 1.0f;

  #region エディタ設定

  [SerializeField]
  private UIGrid container;

  [SerializeField]
  private GameObject prefab;

  #endregion

  #region エントリ

  [System.Serializable]
  public struct Entry {
    public string message;
    public AvatarModel avatar;

    public Entry(string message, AvatarModel avatar) {
      this.message = message;
      this.avatar = avatar;
    }
  }

  private Queue<Entry> entryQueue = new Queue<Entry>();
  #endregion

  #region メッセージ出力制御

  /// <summary>
  /// アクティベートフラグ<br/>
  /// アプリ動作中にダイアログがなくなった時のみ<c>true</c>になる
  /// </summary>
  private bool activate = false;

  /// <summary>
  /// メッセージ出力制御フラグ
  /// </summary>
  private bool outputNow = false;

  #endregion

  #region 基本処理

  public override void SingleAwake() {
    // Starts inactive, so messages added early only queue up until Activate is called.
    Deactivate();
  }

  /// <summary>
  /// 有効化する
  /// </summary>
  public void Activate() {
    activate = true;
    ShowQueue();
  }

  /// <summary>
  /// 無効化する<br/>
  /// 多重ポップアップ等不要になった時点で行う
  /// </summary>
  public void Deactivate() {
    activate = false;
  }

  /// <summary>
  /// キューが空か
  /// </summary>
  public bool Empty {
    get {
      return entryQueue.Count <= 0;
    }
  }
  #endregion

  #region キュー操作

  /// <summary>
  /// メッセージを格納する
  /// </summary>
  /// <param name="message"></param>
  public void Add(string message, AvatarModel avatar = null) {
    entryQueue.Enqueue(new Entry(message, avatar));
    if (this.activate) {
      ShowQueue();
    }
  }

  /// <summary>
  /// キューを消費処理する
  /// </summary>
  public void ShowQueue() {
    if (Empty) {
      return;
    }
    if (!this.activate) {
      return;
    }
    if (outputNow) {
      return; // 多重駆動防止
    }
    outputNow = true;
    StartCoroutine(_ShowQueue());
  }

  private IEnumerator _ShowQueue() {
    while (!Empty) {
      // Breaking leaves the remaining entries queued; a later Activate or a message's finish
      // callback resumes them.
      if (!this.activate) {
        break;
      }

      // いっぱいだったら下がるのを待つ
      if (container.transform.childCount >= maxDispCount) {
        break;
      }

      // キューの取得
      var entry = entryQueue.Dequeue();

      // 対象のアバターがもう存在しなければスキップ
      if (entry.avatar != null && entry.avatar.id != null) {
        int avatarId = entry.avatar.id.Value;
        var allAvatar = new AvatarCollection(SingletonBehaviour<AvatarManager>.Instance.Collection);
        allAvatar.AddRange(SingletonBehaviour<AvatarManager>.Instance.Unborns);
        if (!allAvatar.Exists(a => a.id == avatarId)) {
          continue;
        }
      }

      // コンテンツ生成＋ポップアップ位置の調整
      GenerateMessage(entry.message);
      container.repositionNow = true;
      container.Reposition();

      Debug.Log("Simple Message: " + entry.message);

      // 少し待つ
      yield return new WaitForSeconds(waitForGenerate);
    }
    // Cleared on every loop exit so that the next ShowQueue call can start a new coroutine.
    outputNow = false;
  }
  #endregion

  #region Simple Message

  /// <summary>
  /// メッセージを生成する
  /// </summary>
  /// <param name="message"></param>
  private void GenerateMessage(string message) {
    var simpleMessage = SingletonBehaviour<UIManager>.Instance.GenerateUI<SimpleMessage>(prefab);
    simpleMessage.transform.parent = container.transform;
    Util.Normalize(simpleMessage.transform);

    simpleMessage.Initialize(message);
    // This callback is what restarts the queue once a slot in the grid frees up.
    simpleMessage.onFinish = OnMessageFinish;
  }

  private void OnMessageFinish() {
    container.repositionNow = true;
    container.Reposition();
    ShowQueue();
  }
  #endregion
}
