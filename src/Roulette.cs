/*
 * Roulette tile whose visuals and tap follow Opr.Instance.IsRouletteActive. If the roulette is
 * inactive at Start, the object is disabled. If it is active, the dealer animates, and a shine
 * effect lights when a discounted play is available outside the tutorial. A home tap opens one
 * cached RouletteWindow or shows a closed message.
 */
using UnityEngine;
using UniRx;

public class Roulette : TileObject
{
	private RouletteWindow rouletteWindow;
	public string tapSe = string.Empty;
	[SerializeField] private GameObject shiningEffect;
	[SerializeField] private Animator dealerAnimator;

	public override void Start ()
	{
		if (!Opr.Instance.IsRouletteActive ()) {
			gameObject.SetActive (false);
			// Returning before base.Start skips the base start-up for an inactive roulette.
			return;
		}
		base.Start ();
		Shine ();
		ChangeDealerAnimation ();
	}

	// IsRouletteActive()のチェックをしてOKであれば呼び出す
	public void Shine ()
	{
		shiningEffect.SetActive (!SingletonBehaviour<TutorialManager>.Instance.InTutorial && IsPlayDiscount ());
	}

	// IsRouletteActive()のチェックをしてOKであれば呼び出す
	public void ChangeDealerAnimation ()
	{
		dealerAnimator.SetBool ("Active", !SingletonBehaviour<TutorialManager>.Instance.InTutorial);
	}

	public void Initialize ()
	{
		if (Opr.Instance.IsRouletteActive ()) {
			PreloadShopItemIcon ();
		}
	}

	private void PreloadShopItemIcon ()
	{
		if (OprRoulette.Current == null) {
			return;
		}
		foreach (OprRoulettePrize prize in OprRoulette.Current.roulettePrizes) {
			// The loaded sprite is discarded; only the request itself is wanted here.
			SingletonBehaviour<AssetManager>.Instance.Get<Sprite> (prize.MstShop.imagePath, (sprite) => {
			});
		}
	}

	public override void OnTap (bool isHome)
	{
		if (tapSe != string.Empty) {
			SingletonBehaviour<SoundManager>.Instance.PlaySound (tapSe);
		}
		base.OnTap (isHome);
		if (!isHome) {
			return;
		}
		if (!Opr.Instance.IsRouletteActive ()) {
			SingletonBehaviour<FieldMessageNoticer>.Instance.NoticeMessage (
				Localization.Get ("Roulette.FieldMessage.ClosedRoulette"),
				GetCenterPoint (),
				2,
				SeType.Normal);
		} else if (rouletteWindow == null) {
			UserStorage.ShowRoulette (SingletonBehaviour<GameController>.Instance.User);
			// Shine is re-evaluated after UserStorage.ShowRoulette, so the effect reflects what
			// that call stores.
			Shine ();
			rouletteWindow =
				SingletonBehaviour<UIManager>.Instance.PresentUI<RouletteWindow> ("RouletteWindow");
		}
	}

	private bool IsPlayDiscount ()
	{
		// Example: at home with 0 plays and a discount count of 1, the discount applies only if
		// UserStorage.IsRouletteShine also holds.
		return IngameController.IsHome &&
		IngameController.Instance.User.roulette.roulettePlayCount < Opr.Instance.roulette.discountPlayCount &&
		UserStorage.IsRouletteShine (SingletonBehaviour<GameController>.Instance.User);
	}
}
