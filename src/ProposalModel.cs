/*
 * Wraps the server's proposal endpoints for avatar pairs and holds one proposal's state. The
 * sending side (create, cancel, cheer up, retry, wedded) builds URLs from fromAvatarId. The
 * receiving side (accept, reject, wedded) builds them from toAvatarId. Display flags live in a
 * local record keyed by the proposal id. Static helpers score compatibility between two avatars
 * and split server error text into its parts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class ProposalModel : BaseModel {
  private static readonly string ResourcePath = "/api/avatars";
  public enum Approach { Direct, Arranged }
  public enum State { Pending, Hesitant, Rejected, Accepted }

  public Approach approach;
  public int fromAvatarId;
  public int toAvatarId;
  public int compatibility;
  public int fromRewardRankPoint;
  public int toRewardRankPoint;
  public AvatarModel fromAvatar;
  public AvatarModel toAvatar;
  public State state;
  public string invalidateAt;

  public bool isRealFriend;
  public bool isGameFriend;
  public int? mstProposalRejectMessageId;

  /// <summary>
  /// These flags test one state each; Accepted has no shortcut, so compare state directly.
  /// </summary>
  public bool Pending { get { return state == State.Pending; }}
  public bool Hesitant { get { return state == State.Hesitant; }}
  public bool Rejected { get { return state == State.Rejected; }}
  /// <summary>
  /// True from the moment GameTime.Now reaches the parsed invalidateAt time.
  /// </summary>
  public bool IsInvalid { get { var invalid = GameTime.Parse(invalidateAt);
                                  Debug.Log(invalid);
                                  return GameTime.Now >= invalid; } }

  /// <summary>
  /// A proposal fetched from the server carries only the other party's avatar, so which one is set
  /// tells the direction: toAvatar set means sent, fromAvatar set means received.
  /// </summary>
  public bool IsSent { get { return toAvatar != null; }}
  public bool IsReceived { get { return fromAvatar != null; }}

  /// <summary>
  /// Maps each approach to a fixed display label, with an empty string for any value outside the
  /// enum.
  /// </summary>
  public string approachString {
    get {
      string approachStr = string.Empty;
      switch (this.approach) {
        case Approach.Direct:
          approachStr = "プロポーズ";
          break;
        case Approach.Arranged:
          approachStr = "お見合い";
          break;
      }
      return approachStr;
    }
  }

  /// <summary>
  /// Reads and writes go to the local record for this proposal id, created on first use, so id must
  /// have a value or .Value throws.
  /// </summary>
  public bool ShowedOffer {
    get { var record = BaseStorage<ProposalStorage, ProposalRecord>.GetOrCreate(this.id.Value);
      return record.showedOffer; }
    set { var record = BaseStorage<ProposalStorage, ProposalRecord>.GetOrCreate(this.id.Value);
      record.showedOffer = value; }
  }

  public bool ShowedRejected {
    get { var record = BaseStorage<ProposalStorage, ProposalRecord>.GetOrCreate(this.id.Value);
      return record.showedRejected; }
    set { var record = BaseStorage<ProposalStorage, ProposalRecord>.GetOrCreate(this.id.Value);
      record.showedRejected = value; }
  }

  /// <summary>
  /// チュートリアル用のダミーデータ
  /// </summary>
  public static ProposalModel CreateTutorialDummyModel(AvatarModel avatar)
  {
    // The dummy has no id and no toAvatar, so it reads as a received, pending proposal from the
    // given avatar to itself.
    var model = new ProposalModel();
    model.fromAvatar = avatar;
    model.fromAvatarId = avatar.id.GetValueOrDefault();
    model.toAvatarId =avatar.id.GetValueOrDefault();
    model.state = ProposalModel.State.Pending;
    return model;
  }

  public static void Proposals(Action<List<ProposalModel>> onSuccess, Action onError = null)
  {
    Action<List<ProposalModel>> callback = (models) => { onSuccess(models); };
    Net.HTTP.GetAndParse<List<ProposalModel>>("{0}/proposals".F(ResourcePath), null, callback);
  }

  public static void Create(int from_avatar_id, int to_avatar_id, Approach approach, Action<ProposalModel> onSuccess, Action<string> onConflict, Action onError = null) {
    // The server expects lowercase words, not the enum's numeric value.
    var approachStr = approach == Approach.Arranged ? "arranged" : "direct";
    var wwwForm = new WWWForm();
    wwwForm.AddField("to_avatar_id", to_avatar_id);
    wwwForm.AddField("approach", approachStr);

    Net.HTTP.PostAndParse<ProposalModel>(
      EntryPoint(ResourcePath, from_avatar_id, "sent_proposal"),
      wwwForm,
      (ProposalModel model) => { onSuccess(model); }, onConflict
    );
  }

  public void Cancel(bool isUseCrystal, Action onSuccess, Action<string> onConflict, Action onError = null) {
    var wwwForm = new WWWForm();
    // The use_crystal field is sent only when true, so a false flag posts an empty form.
    if(isUseCrystal) {
      wwwForm.AddField("use_crystal", isUseCrystal ? "true" : "false");
    }
    Net.HTTP.Delete(
      EntryPoint(ResourcePath, fromAvatarId, "sent_proposal/cancel"),
      wwwForm,
      (ZaldeTia.HTTP http) => { onSuccess(); },
      onConflict
    );
  }

  public void CheerUp(Action<ProposalResultPoint> onSuccess, Action<string> onConflict,  Action onError = null) {
    Action<ProposalResultPoint> callback = (ProposalResultPoint model) => {
      onSuccess(model);
    };

    Net.HTTP.DeleteAndParse<ProposalResultPoint>(
      EntryPoint(ResourcePath, fromAvatarId, "sent_proposal/cheer_up"),
      null,
      callback, onConflict
    );
  }

  public void Wedded(Action onSuccess, Action<string> onConflict, Action onError = null) {
    Net.HTTP.Delete(
      EntryPoint(ResourcePath, fromAvatarId, "sent_proposal/wedded"),
      null,
      (ZaldeTia.HTTP http) => { onSuccess(); },
      onConflict
    );
  }

  public void Retry(bool isUseCrystal, Action<bool> onSuccess, Action<string> onConflict, Action onError = null) {
    var wwwForm = new WWWForm();
    if(isUseCrystal) {
      wwwForm.AddField("use_crystal", isUseCrystal ? "true" : "false");
    }
    Net.HTTP.PatchAndParse<Result>(
      EntryPoint(ResourcePath, fromAvatarId, "sent_proposal/retry"),
      wwwForm,
      (Result result) => { onSuccess(result.result); }, onConflict
    );
  }

  public void Accept(Action<ProposalModel> onSuccess, Action<string> onConflict, Action onError = null) {
    var wwwForm = new WWWForm();
    wwwForm.AddField("from_avatar_id", fromAvatarId);

    Net.HTTP.PatchAndParse<ProposalModel>(
      EntryPoint(ResourcePath, toAvatarId, "received_proposals/accept"),
      wwwForm,
      (ProposalModel model) => {
        // Copies the server's reward points and new state onto this instance before the callback,
        // so views holding this object see the accepted result.
        this.fromRewardRankPoint = model.fromRewardRankPoint;
        this.toRewardRankPoint = model.toRewardRankPoint;
        this.state = model.state;
        onSuccess(model);
      }, onConflict
    );
  }

  public void Reject(int? mstRejectMessageId, Action<ProposalResultPoint> onSuccess, Action<string> onConflict) {
    WWWForm wwwForm = new WWWForm();
    wwwForm.AddField("from_avatar_id", fromAvatarId);
    if(mstRejectMessageId != null) {
      wwwForm.AddField("mst_proposal_reject_message_id", mstRejectMessageId.Value);
    }

    Net.HTTP.PatchAndParse<ProposalResultPoint>(
      EntryPoint(ResourcePath, toAvatarId, "received_proposals/reject"),
      wwwForm,
      (ProposalResultPoint model) => {
        onSuccess(model);
      }, onConflict
    );
  }

  /// <summary>
  /// Uses the same reject endpoint as Reject, but sends every id as a repeated from_avatar_ids[]
  /// field.
  /// </summary>
  public void RejectAll(int[] fromAvatarIds, int? mstRejectMessageId, Action<ProposalResultPoint> onSuccess, Action<string> onConflict) {
    WWWForm wwwForm = new WWWForm();

    foreach(int avatarId in fromAvatarIds) {
      wwwForm.AddField("from_avatar_ids[]", avatarId);
    }

    if(mstRejectMessageId != null) {
      wwwForm.AddField("mst_proposal_reject_message_id", mstRejectMessageId.Value);
    }

    Net.HTTP.PatchAndParse<ProposalResultPoint>(
      EntryPoint(ResourcePath, toAvatarId, "received_proposals/reject"),
      wwwForm,
      (ProposalResultPoint model) => {
        onSuccess(model);
      }, onConflict
    );
  }

  public void ReceivedWedded(Action onSuccess, Action<string> onConflict) {
    Net.HTTP.Delete(
      EntryPoint(ResourcePath, toAvatarId, "received_proposals/wedded"),
      null,
      (ZaldeTia.HTTP http) => { onSuccess(); },
      onConflict
    );
  }

  /// <summary>
  /// Sums four parts: rank gap times 3, age gap, the target's charm, and minus half the personality
  /// distance. For example, target level 5 and own level 3 give 6. Ages 25 and 20 give 5. Charm is
  /// 10. Personality 30 against favorite 40 gives -5. The total is 16. A missing rank logs an error
  /// and returns -1.
  /// </summary>
  public static int AffinityPoint(AvatarModel fromAvatar, AvatarModel toAvatar, MstRank myRank, MstRank targetRank) {
    if (myRank == null || targetRank == null) {
      Debug.LogError("Error: not found MstRank.");
      return -1;
    }

    // ランク差ポイント
    var rankGapLevel = targetRank.level - myRank.level;
    var rankPoint = rankGapLevel * 3;
    Debug.Log("①:RankPoint" + rankPoint);

    // 年齢差ポイント
    var agePoint = fromAvatar.Age - toAvatar.Age;
    Debug.Log("②:AgePoint" + agePoint);

    // 魅力ポイント
    var charmPoint = toAvatar.ability.charm;
    Debug.Log("③:CharmPoint" + charmPoint);

    // 性格一致ポイント
    var opponentPersonality = toAvatar.ability.personality;
    var favorite = fromAvatar.ability.favorite; // 好きなもしくは嫌いな性格レベル
    var affinityGap = Mathf.Abs(opponentPersonality - favorite);
    // Integer division truncates toward zero, so a gap of 7 gives -3.
    var affinityPoint = (int)-affinityGap / 2;
    Debug.Log("④:AffinityPoint" + affinityPoint);

    var result = rankPoint + agePoint + charmPoint + affinityPoint;
    Debug.Log("BeforeResult:" + result);

    // 相性がマイナスの場合、[この性格なら、似合い度が10段階マイナスとして計算される。]
    if (result < 0) {
      // A negative total gets 50 minus the proposer's personality, never less than 0. With
      // personality 30 and a total of -8, the total becomes 12. With personality 50 or more,
      // nothing is added.
      var plus = Mathf.Clamp(50 - fromAvatar.ability.personality, 0, int.MaxValue);
      result += plus;
    }
    Debug.Log("AffinityPoint:" + result);
    return result;
  }

  /// <summary>
  /// Splits on '|' into WindowComment and AvatarComment. "A|B|C" gives A and B, while "A" gives A
  /// plus the localized default for the second key. Parts past the second are ignored, and a null
  /// err throws.
  /// </summary>
  public static Dictionary<string, string> ErrorMassageSplit(string err) {
    var errorMessage = new Dictionary<string, string>();
    var keyName = new string[]{
      "WindowComment",
      "AvatarComment",
    };

    var data = err.Split('|');
    for (var i = 0; i < keyName.Length; i++) {
      var value = Localization.Get("ProposalModel.DefaultErrMessage");
      if (i < data.Length) {
        value = data[i];
      }
      errorMessage.Add(keyName[i], value);
    }
    return errorMessage;
  }
}
