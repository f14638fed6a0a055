/*
 * Checks an account linking code and reads the server's current linking and invitation codes. Each
 * call is a single request to a path under /api/setting. The two getters pull one named key from a
 * JSON dictionary.
 */
using System.Collections.Generic;
using System;
using UnityEngine;


public class SettingModel : BaseModel {
  private static readonly string ResourcePath = "/api/setting";

  /// <summary>
  /// 連携コードを検証して、連携ができるか確認する
  /// </summary>
  /// <param name="linkingCode">検証する連携コード</param>
  public static void ValidateLinkingCode(string linkingCode, Action onSuccess, Action<string> onConflict, Action onComplete) {
    // Runs the caller's onComplete through the request's completion hook, so it fires alongside
    // whichever of onSuccess or onConflict applies.
    Func<ZaldeTia.HTTP, bool> onCompleted = (http) => {
      onComplete();
      return true;
    };

    var wwwForm = new WWWForm();
    wwwForm.AddField("linking_code", linkingCode);

    Net.HTTP.Post(
      ResourcePath + "/validate_linking_code",
      wwwForm,
      (http) => { onSuccess(); }, onConflict,
      null, null, 
      onCompleted);
  }

  /// <summary>
  /// サーバにセットされた連携コードの取得
  /// </summary>
  public static void LinkingCode(Action<string> onSuccess) {
    var codeKey = "linkingCode";
    Action<Dictionary<string,string>> callback = (json) => {
      // The dictionary indexer throws KeyNotFoundException if the response lacks this key, and the
      // same holds for invitationCode below.
      onSuccess(json[codeKey]);
    };

    Net.HTTP.GetAndParse<Dictionary<string,string>>(ResourcePath + "/linking_code", null, callback);
  }

  /// <summary>
  /// 招待コードの取得
  /// </summary>
  public static void InvitationCode(Action<string> onSuccess) {
    Action<Dictionary<string,string>> callback = (json) => {
      onSuccess(json["invitationCode"]);
    };

    Net.HTTP.GetAndParse<Dictionary<string,string>>(ResourcePath + "/invitation_code", null, callback);
  }
}
