/*
 * Builds the notification settings list from the serialized item array. Items are sorted by
 * category, a localized heading is inserted before each category's first item, and every row is
 * named with a running counter so the grid lays rows out in that order. Each item starts unchecked
 * and reports toggles to OnToggle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PushNoticeView : BaseUI
{
	public enum Type
	{
		ProposeOffer,	// お見合い申し込み通知
		Birth,			// 出産通知
		LastAccess,		// 長期未訪問通知

		PlowFieldFinish,// 耕す完了通知
		FacilityFinish,	// 施設内容完了通知
		ConstructFinish,// 建設完了通知

		SeaFinish,		// 海探索完了通知
		MountainFinish,	// 山探索完了通知
		MineFinish,		// 採掘完了通知
		SchoolFinish,	// 授業完了通知

		ShipArrive,		// 宅配便到着通知

		NoticeEvent,	// イベント・キャンペーン通知
	}

	public enum Category
	{
		Avatar,		// アバター
		Farm,		// 農場
		Event,		// イベント
	}

	[Serializable]
	struct Item
	{
		public Category category;
		public Type type;
		public string title;
	}

	[SerializeField]
	Prefab subtitlePrefab;

	[SerializeField]
	Prefab itemPrefab;

	[SerializeField]
	Item[] itemList;

	[SerializeField]
	UIScrollView scrollView;

	[SerializeField]
	UIGrid itemGrid;

	void Start()
	{
		// Copied so that sorting leaves the serialized array untouched; List.Sort is not stable,
		// so items of one category may not keep their serialized order. At least one entry is
		// required because element 0 is read directly.
		List<Item> newItemList = new List<Item>(itemList);

		// 種類順でソート.
		newItemList.Sort((Item l, Item r)=>{ return (int)l.category - (int)r.category; });

		int num = 0;

		// 先頭を追加
		AddSubtitle(num, newItemList[0].category);
		num++;
		AddItem(num, newItemList[0].type, newItemList[0].title);
		num++;

		// ループでタイプ変わり目にサブタイトルを追加
		var category = newItemList[0].category;
		// A heading is added only when the category differs from the previous row; for Avatar,
		// Farm, Farm the counter gives 0000 Avatar heading, 0001 item, 0002 Farm heading, 0003 and
		// 0004 items.
		for ( int i = 1; i < newItemList.Count; i++ )
		{
			var item = newItemList[i];
			if ( category != item.category )
			{
				AddSubtitle(num, item.category);
				num++;
			}

			AddItem(num, item.type, item.title);
			num++;

			category = item.category;
		}

		itemGrid.Reposition();
		itemGrid.repositionNow = true;
		scrollView.ResetPosition();
	}

	void AddSubtitle(int num, Category category)
	{
		// リネーム.ソート順が辞書式のため
		GameObject go = Util.InstantiateTo(itemGrid.gameObject, subtitlePrefab);
		// D4 pads to four digits so names sort numerically, for example 0002_ before 0010_; this
		// holds for up to 10000 rows.
		go.name = num.ToString("D4") + "_" + go.name;

		PushNoticeSubtitle subtitle = go.GetComponent<PushNoticeSubtitle>();
		subtitle.Initialize(GetCategoryTitle(category));
	}

	void AddItem(int num, Type type, string title)
	{
		// リネーム.ソート順が辞書式のため
		GameObject go = Util.InstantiateTo(itemGrid.gameObject, itemPrefab);
		go.name = num.ToString("D4") + "_" + go.name;

		PushNoticeItem item = go.GetComponent<PushNoticeItem>();

		bool defaultCheck = false;
		item.Initialize(type, title, defaultCheck);
		item.onToggle = OnToggle;
	}

	void OnToggle(Type type, bool isOn)
	{
		Debug.LogWarning("仮。Push通知のON/OFFを実装するべし！: " + type + ", " + isOn);
	}

	string GetCategoryTitle(Category category)
	{
		switch (category)
		{
			case Category.Avatar : 
				return Localization.Get("PushNoticeView.CategoryAvatar");

			case Category.Farm : 
				return Localization.Get("PushNoticeView.CategoryFarm");

			case Category.Event : 
				return Localization.Get("PushNoticeView.CategoryEvent");

			default:
				// A category with no case here gets an empty heading.
				return string.Empty; 
		}
	}

	public void OnBackButtonClicked()
	{
		if( this.navigation != null )
		{
			this.navigation.Back(true);
		}
	}
}
