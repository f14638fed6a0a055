/*
 * Shows a locked plot of land that the player unlocks by tapping. Initialize stores the master
 * data that TileGroup reads to find the covered tiles, so it has to be called before the block is
 * Put. A tap passes through several checks, then opens a confirmation window whose callbacks
 * report the unlock to UntappedLandControl and start the release animation. The shared TapOkFlg
 * blocks further taps until the AnimationControl callback restores it and destroys the block.
 */
using System;
using UnityEngine;

/// <summary>領地解放タイル.</summary>
public class UntappedLandBlock : TileObject
{
	/// <summary>並び順.</summary>
	[ReadOnlyField][SerializeField] private int sortingOrder;

	[SerializeField] private RuntimeAnimatorController releaseAnimatorController;

	/// <summary>マスタデータ.</summary>
	private MstUntappedLand mstUntappedLand;
	public MstUntappedLand MstUntappedLand {
		get {
			return mstUntappedLand;
		}
	}

	/// <summary>[確認]ウィンドウ.</summary>
	private TappedLandWindow window;

	/// <summary>タップ判定.</summary>
	private PolygonCollider2D tapCollider;

	/// <summary>初期化.</summary>
	public void Initialize (MstUntappedLand mst)
	{
		mstUntappedLand = mst;
	}

	/// <summary>Awake.</summary>
	public override void Awake ()
	{
		base.Awake();

		this.animator = gameObject.GetComponent<Animator>();
		// The animator stays off until the release, so nothing plays beforehand.
		this.animator.enabled = false;
		this.tapCollider = GetComponent<PolygonCollider2D>();
		// AnimationControl calls DestroyOneself through this callback, which ends the release.
		GetComponent<AnimationControl>().onDestroyDeadTree = DestroyOneself;
	}

	/// <summary>Start.</summary>
	public override void Start ()
	{
		base.Start();
		// Snaps the position to the grid before the draw order is computed from that position.
		transform.position = CalculateGridPosition(transform.position);
		SetOrderInLayer(OrderInLayerManager.CalculateOrderInLayer(transform.position));
	}

	/// <summary>タップされた時.</summary>
	public override void OnTap (bool isHome)
	{
		base.OnTap(isHome);
		// Runs before any check, so even a rejected tap closes the shop.
		IngameController.Instance.OnShopClosed();
		// みてね表示中はタップ不可.
		if (!isHome) {
			return;
		}
		// アニメーション中はタップ不可.
		if (!SingletonBehaviour<UntappedLandControl>.Instance.TapOkFlg) {
			return;
		}
		// 必要ランクのLvに足りない.
		var requiredRankLevel = SingletonBehaviour<UntappedLandControl>.Instance.ExtensionRequiredRankLevel;
		// Shows the name of the rank whose level is required.
		if (requiredRankLevel > IngameController.Instance.User.RankLevel) {
			string name = MstRank.FindByRankLevel(requiredRankLevel).name;
			string text = Localization.Format("UntappedLandLockedMessage", name);
			SingletonBehaviour<FieldMessageNoticer>.Instance.NoticeMessage(text, transform.position, 2, SeType.Normal);
			return;
		}
		// 解放できない領地はタップ不可.
		if (!SingletonBehaviour<UntappedLandControl>.Instance.IsTapped(mstUntappedLand)) {
			string text = Localization.Get("UntappedLandCantTappedMessage");
			SingletonBehaviour<FieldMessageNoticer>.Instance.NoticeMessage(text, transform.position, 2, SeType.Normal);
			return;
		}
		// [確認]ウィンドウ.
		if (this.window == null) {
			this.window = SingletonBehaviour<UIManager>.Instance.PresentUI("TappedLandWindow") as TappedLandWindow;
			this.window.TappedCallback = () => {
				// Either callback passes this block to UntappedLandControl and then starts the
				// same release animation.
				SingletonBehaviour<UntappedLandControl>.Instance.Tapped(this);
				this.TappedLandAnimation();
			};
			this.window.TappedWithUseCrystalCallback = (needCrystal, applyMethod) => {
				SingletonBehaviour<UntappedLandControl>.Instance.TappedWithUseCrystal(this, needCrystal, applyMethod);
				this.TappedLandAnimation();
			};
		}
	}

	/// <summary>領地解放演出開始.</summary>
	private void TappedLandAnimation ()
	{
		// タップが押された時の音.
		SingletonBehaviour<SoundManager>.Instance.PlaySound("se_common_fief_up", 0);
		// アニメーション中にタップさせないためのフラグ.
		SingletonBehaviour<UntappedLandControl>.Instance.TapOkFlg = false;
		// With the collider off, the block can no longer be tapped while the animation plays.
		this.tapCollider.enabled = false;
		// Animatorを有効化することにより再生.
		this.animator.runtimeAnimatorController = this.releaseAnimatorController;
		this.animator.enabled = true;
	}

	/// <summary>自身を削除.</summary>
	private void DestroyOneself ()
	{
		// The flag is restored before destruction so the other blocks can be tapped again.
		SingletonBehaviour<UntappedLandControl>.Instance.TapOkFlg = true;
		Destroy(this.gameObject);
	}

	/// <summary>表示順をセットする.</summary>
	protected override void SetOrderInLayer (int order)
	{
		sortingOrder = order;
		foreach (SpriteRenderer sr in Util.GetAllComponents<SpriteRenderer>(this.gameObject)) {
			// Background sprites go to the "FacilityGround" layer with order 0; every other sprite
			// uses "Default" with the computed order.
			if (bgSprites.Contains(sr)) {
				sr.sortingLayerName = "FacilityGround";
				sr.sortingOrder = 0;
			} else {
				sr.sortingLayerName = "Default";
				sr.sortingOrder = this.sortingOrder;
			}
		}
	}
}
