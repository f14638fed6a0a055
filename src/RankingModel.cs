/*
 * Fetches pages of ranking entries and the player's own entry for a chosen category and genre, and
 * maps a rank to its medal sprite. The enum names are lowercased and sent as request fields, so
 * renaming a member changes what the server receives.
 */
using System;
using UnityEngine;
using ZaldeTia;


public class RankingModel : BaseModel {
  private static readonly string ResourcePath = "/api/rankings";

  public static readonly string GoldMedalSprite = "RankingMedal0";
  public static readonly string SilverMedalSprite = "RankingMedal1";
  public static readonly string BronzeMedalSprite = "RankingMedal2";
  public static readonly string NormalMedalSprite = "RankingMedal3";
  /// <summary>
  /// Only ranks 1 to 3 get their own medal. Zero, negative and higher numbers all fall back to the
  /// normal sprite.
  /// </summary>
  public static string MedalSpriteName(int rankingNumber) {
    switch(rankingNumber) {
    case 1: return GoldMedalSprite;
    case 2: return SilverMedalSprite;
    case 3: return BronzeMedalSprite;
    default: return NormalMedalSprite;
    }
  }

  /// <summary>
  /// ランキングの種類
  /// </summary>
  public enum Category : int {
    Level = 0,
    RankPoint = 1,
    Popularity = 2,
  }

  /// <summary>
  /// 公開範囲
  /// </summary>
  public enum Genre : int {
    Global = 0, // 全体
    Friend = 1, // リアルフレンド
  }


  /// <summary>
  /// 上下情報
  /// </summary>
  public enum Situation : int {
    Upper = 0, // 上
    Same = 1,  // この順位
    Lower = 2, // 下
    None = 3, // なし
  }

  public PlayerModel player;
  public int playerLevel;
  public int playerRankPoint;
  public int playerPopularity;
  public Situation situation;
  public int rankingNumber; // 順位

  /// <summary>
  /// レスポンス側指定ずれ修正のためviewのcellIndexに対応する値を保持する変数
  /// </summary>
  public int rankingIndex;
  /// <summary>
  /// Read-only view over the public rankingIndex field, which callers can still assign directly.
  /// </summary>
  public int RankingIndex { 
    get {
      return rankingIndex;
    }
  }

  public static void LoadRankings(int page, Genre genre, Category category, Action<RankingModel[]> onSuccess, Action<string> onConflict) {
    var req = new WWWForm();
    req.AddField("page", page);
    // Lowercasing the name turns Category.RankPoint into "rankpoint" and Genre.Global into
    // "global".
    req.AddField("category", category.ToString().ToLower());
    req.AddField("genre", genre.ToString().ToLower());

    Net.HTTP.GetAndParse<RankingModel[]>(ResourcePath, req, models => { onSuccess(models); }, onConflict);
  }

  /// <summary>
  /// Same query as LoadRankings without a page, sent to the "/own" path and parsed as a single
  /// entry.
  /// </summary>
  public static void LoadOwnRanking(Genre genre, Category category, Action<RankingModel> onSuccess, Action<string> onConflict) {
    var req = new WWWForm();
    req.AddField("category", category.ToString().ToLower());
    req.AddField("genre", genre.ToString().ToLower());

    Net.HTTP.GetAndParse<RankingModel>(ResourcePath + "/own", req, model => { onSuccess(model); }, onConflict);
  }
}
