/*
 * Supplemental tutorial categories and the level and rank thresholds that trigger them.
 * FindAllLevelUpTutorial and FindAllRankUpTutorial take a before and after value and return the
 * categories whose threshold was crossed. Create posts a category to the server as an integer.
 */
using System;
using Net;
using UnityEngine;
using System.Collections.Generic;

public class SupplementalTutorialModel : BaseModel
{

	/// <summary>
	/// Create sends each value as its integer position, so inserting or reordering members changes
	/// the numbers sent to the server.
	/// </summary>
	public enum Categories
	{
		MyHouseTap, // マイハウスをタップ
		GetAdoptive, // 養子をもらう(旧 養子をもらう(Let's養子))
        AvatarInventoryOver, // アイテムボックスが溜まってきた
        AvatarAgonied, // アバターの作業能力・HPが一定の数値を下回った
		ProposeNeighbor, // 隣人に結婚を申し込む
		AvatarMarry, // アバターが結婚した
		InheritanceFamiliy, // アバターを家督に託す
		AvatarRetire, // アバターを隠居させる
		ActivateWorkshop, // 工房を起動するには？
		ActivateNursery, // 養育小屋を起動するには？
		ActivateSchool, // 学校を起動するには？
		AvatarPregnancy, // アバターが妊娠した
		DNAReferenceTap, //属性をタップしたら（DNA参照モードに移行したら）
		ChildAppearance, // アバターが赤ちゃんを出産した
		AvatarSkill, // アバターの超能力が発動した
		ActivateMine, // 鉱山を起動するには？
		ActivateHarbor, // 港を起動するには？
		GetExclusionTool, // 天啓：排斥の槌
		ActivateKiosk, // キオスクを起動するには？
		GotoNeighbor, // お隣さんの家に行くには？
		ActivateUntappedLand, // 空き地を起動するには？
		ActivateTree, // 世界樹を起動するには？
		TreeWithered, // 世界樹が枯れそう
		InventoryTap, // スキマをタップしたときのアイテムボックス
        AvatarRebel, // 天啓：伴侶のことが忘れられない
		OpenFriend, //初めて友達になれるとき(西の国還ってきた時に見せる)
		MoveFacility, // 初めて施設を移動させたときに起動
		WorkshopTap, // 工房を独自の建物としてタップ
		Achievement, // 図鑑のタップ
		ShoppingCartTap, // カタログのタップ
		NeighborTreeChopDown, // 隣人から世界樹の切り株をもらったときに起動
		BalloonTap, // パッチノートの吹き出しをタップ
		MaidAppeared, // メイドが登場したとき
		FianceSelected, // 結婚アバターの後継者が確定したとき
		ForceBirthAvatar, // アバターを即時出産したとき
        Viscount, // 男爵から子爵になったとき
        PrincessOrder, // プリンセスオーダー実装時に出るチュートリアルのカテゴリ。
        PrincessOrderUseCrystal, // プリンセスオーダーの時間短縮
        Business, // 事業を開始
        SlotMachine, // スロットマシンを開始
        BusinessFriendSupport, // 事業へ協力(フレンド)
	}

    public enum ActionCategory
    {
        ChaseCamera,

    }

    public Categories category;
    public static readonly int SHOW_NEIGHBOR_TREE_CHOP_DOWN_LEVEL = 12;
	public static readonly int SHOW_MAID_APPEARED_RANK = 13;
	/// <summary>
	/// Categories that need an extra action when shown; only MaidAppeared, which chases with the
	/// camera, is listed here.
	/// </summary>
	public static readonly Dictionary<Categories, ActionCategory> CATEGORY_ACTION_DIC = new Dictionary<Categories, ActionCategory>{ { Categories.MaidAppeared, ActionCategory.ChaseCamera }, };
    /// <summary>
    /// Player level at which each category is first shown.
    /// </summary>
    public static readonly Dictionary<Categories, int> SHOW_SUPPLEMENT_TUTORIAL_IN_LEVELUP = new Dictionary<Categories, int>()
	{
		{ Categories.MoveFacility, 5 },
		{ Categories.ActivateMine, 12},
		{ Categories.ActivateTree, 12},
		{ Categories.AvatarSkill, 20 },
	};
	/// <summary>
	/// Rank at which each category is first shown; MaidAppeared uses SHOW_MAID_APPEARED_RANK.
	/// </summary>
	public static readonly Dictionary<Categories, int> SHOW_SUPPLEMENT_TUTORIAL_IN_RANKUP = new Dictionary<Categories, int>()
	{
		{ Categories.ActivateWorkshop, 7},
        { Categories.ActivateSchool, 9},
		{ Categories.ActivateUntappedLand, 11},
		{ Categories.MaidAppeared, SHOW_MAID_APPEARED_RANK},
		{ Categories.Viscount, 26 },
	};

	private static readonly string ResourcePath = "/api/supplemental_tutorials";

	public Categories Category { get { return category; } }

	/// <summary>
	/// Matches thresholds in the range after beforeLevel up to and including afterLevel; e.g. going
	/// from 4 to 12 returns MoveFacility, ActivateMine and ActivateTree but not AvatarSkill.
	/// </summary>
	public static List<Categories> FindAllLevelUpTutorial(int beforeLevel, int afterLevel)
	{
		List<Categories> categories = new List<Categories>();
		foreach (var kvp in SHOW_SUPPLEMENT_TUTORIAL_IN_LEVELUP)
		{
			if (beforeLevel < kvp.Value && kvp.Value <= afterLevel)
			{
				categories.Add(kvp.Key);
			}
		}
		
		return categories;
	}

	/// <summary>
	/// Same half-open range test as the level version, e.g. rank 8 to 11 returns ActivateSchool and
	/// ActivateUntappedLand.
	/// </summary>
	public static List<Categories> FindAllRankUpTutorial(int beforeRank, int afterRank)
	{
		List<Categories> categories = new List<Categories>();
		foreach (var kvp in SHOW_SUPPLEMENT_TUTORIAL_IN_RANKUP)
		{
			if (beforeRank < kvp.Value && kvp.Value <= afterRank)
			{
				categories.Add(kvp.Key);
			}
		}

		return categories;
	}

	public static void Create(Categories category, Action onSuccess = null, Action onError = null)
	{
		WWWForm param = new WWWForm();
		// The enum is sent as its underlying int.
		param.AddField("category", (int)category);
		Net.HTTP.Post(ResourcePath,
					param,
					http =>
					{
						if (onSuccess != null)
						{
							onSuccess();
						}
					});
	}
}
