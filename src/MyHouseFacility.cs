/*
 * Runs the player's house: a tap opens the avatar list window. At home outside the tutorial, the
 * window opens only after a chain of up to four supplemental tutorials. On Start the house
 * registers two callbacks with AvatarEventChecker that show or hide the marriage-offer and agony
 * icons. The tutorial enter and exit handlers, and the list window's close callback, also force
 * the marriage-offer icon during the MarriageAction tutorial.
 */
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// マイハウス
/// </summary>
public class MyHouseFacility : RankUpFacilityBase
{

	//================================================================================
	// データ
	//================================================================================
	[SerializeField]
	private Icons icons;

	/// <summary>
	/// Holds the avatar list window so a tap while it exists does not present another.
	/// </summary>
	private BaseUI window = null;

	//================================================================================
	// 初期化
	//================================================================================
	/// <summary>導入時</summary>
	public override void Start()
	{
		base.Start();

		// The event checker calls these with a flag, and each handler toggles its icon only when
		// the flag differs from the icon's current state.
		SingletonBehaviour<AvatarEventChecker>.Instance.noticeMarriageOffer = SetMarriageOffer;
		SingletonBehaviour<AvatarEventChecker>.Instance.noticeAgony = SetAgony;
	}

	/// <summary>タッチ時</summary>
	public override void OnTap(bool isHome)
	{
		base.OnTap(isHome);

        // A watcher away from home gets no window.
        if (!IngameController.IsHome && IngameController.IsWatcher) {
            return;
        }
		//アバター一覧ウィンドウを開く
		if(SingletonBehaviour<TutorialManager>.Instance.InTutorial || !IngameController.IsHome) {
			// During the main tutorial, or when away from home, the list opens directly with no
			// supplemental tutorials.
			OpenAvatarListWindow();
		} else {
			// 家でチュートリアル中じゃない場合
			SingletonBehaviour<TutorialManager>.Instance.InsertSupplementTutorialBeforeTask(
				SupplementalTutorialModel.Categories.MyHouseTap,
				() => {
					// Each nested call receives the next step as a callback, so the categories run
					// in order: MyHouseTap, then GetAdoptive, AvatarInventoryOver and
					// AvatarPregnancy, with the window opened last. Each inner condition is
					// evaluated only when the enclosing step runs, for example the avatar count
					// below 5 or the worker count reaching house capacity.
					SingletonBehaviour<TutorialManager>.Instance.InsertSupplementTutorialBeforeTask(
						SupplementalTutorialModel.Categories.GetAdoptive,
						() => {
							SingletonBehaviour<TutorialManager>.Instance.InsertSupplementTutorialBeforeTask(
								SupplementalTutorialModel.Categories.AvatarInventoryOver,
								() => {
									SingletonBehaviour<TutorialManager>.Instance.InsertSupplementTutorialBeforeTask(
										SupplementalTutorialModel.Categories.AvatarPregnancy,
										() => {
											OpenAvatarListWindow();
										},
										SingletonBehaviour<AvatarManager>.Instance.Unworkers.Count > 0);
								},
								SingletonBehaviour<AvatarManager>.Instance.Workers.Count >= SingletonBehaviour<FacilityManager>.Instance.facilityCollection.MyHouse.Capacity);
						},
						SingletonBehaviour<AvatarManager>.Instance.Workers.Count < 5);
				},
				true);
		}
	}

	private void OpenAvatarListWindow()
	{
		if(window == null) {
			window = SingletonBehaviour<UIManager>.Instance.PresentUI("AvatarListWindow");
			// When the list window closes during the MarriageAction tutorial, the marriage-offer
			// icon is shown again so the tutorial target stays visible.
			window.OnDisappeared = () => {
				if(SingletonBehaviour<TutorialManager>.Instance.InTutorial) {
					if(SingletonBehaviour<TutorialManager>.Instance.CurrentTutorial.eventTag == "MarriageAction") {
						icons.marriageOfferIcon.SetActive(true);
					}
				}
			};
		}
	}

	//================================================================================
	// ランクアップ時イベント
	//================================================================================
	protected override void ChangeRank(int level)
	{
		base.ChangeRank(level);
	}

	//================================================================================
	// Extensionイベント監視
	//================================================================================
	/// <summary>結婚お伺いメッセージ更新</summary>
	private void SetMarriageOffer(bool flag)
	{
		// The comparison skips SetActive when the icon already has the requested state.
		if(icons.marriageOfferIcon.activeSelf != flag) {
			icons.marriageOfferIcon.SetActive(flag);
		}
	}

	private void SetAgony(bool flag)
	{
		if(icons.agonyIcon.activeSelf != flag) {
			icons.agonyIcon.SetActive(flag);
		}
	}

	//================================================================================
	// Tutorialイベント監視
	//================================================================================
	public void OnEnterTutorial(TutorialEvent e)
	{
		if(e.tutorial.eventTag == "MarriageAction") {
			icons.marriageOfferIcon.SetActive(true);
		}
	}

	public void OnExitTutorial(TutorialEvent e)
	{
		if(e.tutorial.eventTag == "MarriageAction") {
			icons.marriageOfferIcon.SetActive(false);
		}
	}


	//================================================================================
	// UI
	//================================================================================
	[Serializable]
	private class Icons
	{
		public GameObject marriageOfferIcon;
		public GameObject agonyIcon;

		/// <summary>
		/// Mirrors both icons' active states from another Icons instance. Both instances must have
		/// both objects assigned.
		/// </summary>
		public void Copy(Icons icons)
		{
			marriageOfferIcon.SetActive(icons.marriageOfferIcon.activeSelf);
			agonyIcon.SetActive(icons.agonyIcon.activeSelf);
		}
	}
}
