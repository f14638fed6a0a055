/*
 * A window for ringing, either by paying crystals or by using an owned item. The caller picks the
 * mode with InitializeCrystal or InitializeItem, and each of these shows one button and hides the
 * other. The button handlers do not pay the cost up front. They give onExpensiveRing or onItemRing
 * an Action<int, Vector3>, and calling it with an amount and a position pays and closes the
 * window. During the tutorial the crystal path gets a no-op, and the item button is hidden.
 */
using UnityEngine;

public class SelectRingWindow : WindowUI {

	[SerializeField] private UILabel diamondLabel;
	[SerializeField] private UILabel ringItemLabel;
	[SerializeField] private UIButton expensiveRingButton;
	[SerializeField] private UIButton itemRingButton;
	[SerializeField] private UISprite itemRingIcon;
	[SerializeField] private bool isSingleButton;


	private int needCrystal;
	private MstItem mstRingItem;

	public System.Action onRing;
	public System.Action<System.Action<int, Vector3>> onExpensiveRing;
	public System.Action<System.Action<int, Vector3>> onItemRing;


	void Start ()
	{
		var tutorialManager = SingletonBehaviour<TutorialManager>.Instance;
		if (tutorialManager.InTutorial) {
			// Disables the crystal button's entry in lockButtons, which comes from the base
			// window.
			lockButtons.Find (button => button == expensiveRingButton).isEnabled = false;
			itemRingButton.gameObject.SetActive (false);
		}
	}


	public void InitializeCrystal (int crystal)
	{
		if (expensiveRingButton != null) {
			expensiveRingButton.gameObject.SetActive (true);
		}

		if (itemRingButton != null) {
			itemRingButton.gameObject.SetActive (false);
		}

		// With isSingleButton set, needCrystal keeps its previous value (0 if never set), and the
		// label is not updated.
		if (isSingleButton) {
			return;
		}

		needCrystal = crystal;
		diamondLabel.text = crystal.ToString ();
	}

	public void InitializeItem (MstItem mstItem, int havingAmount)
	{
		if (expensiveRingButton != null) {
			expensiveRingButton.gameObject.SetActive (false);
		}

		if (itemRingButton != null) {
			itemRingButton.gameObject.SetActive (true);
		}

		if (isSingleButton) {
			return;
		}

		mstRingItem = mstItem;
		ringItemLabel.text = Localization.Format ("SelectRingWindow.ItemRing.Amount", havingAmount);
	}

	public void OnRingButton ()
	{
		if (onRing != null) {
			onRing ();
		}

		Close ();
	}

	public void OnExpensiveRingButton ()
	{
		var tutorialManager = SingletonBehaviour<TutorialManager>.Instance;
		// No crystals are spent in the tutorial. The listener gets a no-op, so calling it neither
		// charges nor closes the window.
		if (tutorialManager.InTutorial) {
			System.Action<int, Vector3> applyMethod = (amount, pos) => {
				// nothing
			};

			onExpensiveRing (applyMethod);
		} else {
			var gameController = SingletonBehaviour<GameController>.Instance;
			// TryConsumeCrystal returns its own applyMethod, which is wrapped so that calling it
			// also closes this window. The failure callback does nothing, so the window stays
			// open.
			gameController.TryConsumeCrystal (needCrystal, (applyMethod) => {
				// Stops if the window was destroyed before this callback runs.
				if (AlreadyDestroyed ()) {
					return;
				}

				if (onExpensiveRing != null) {
					System.Action<int, Vector3> act = (amount, pos) => {
						applyMethod (amount, pos);
						Close ();
					};

					onExpensiveRing (act);
				}
			}, () => {
				// nothing
			});
		}
	}

	public void OnItemRingButton ()
	{
		if (AlreadyDestroyed ()) {
			return;
		}

		if (onItemRing != null) {
			// Nothing is paid until the listener calls act. It then lowers the owned amount, drops
			// an icon from pos and closes the window.
			System.Action<int, Vector3> act = (amount, pos) => {

				// コスト消費
				var gameController = SingletonBehaviour<GameController>.Instance;
				// mstRingItem is only set by InitializeItem when isSingleButton is false.
				var itemModel = gameController.Items.FindByMstID (mstRingItem.id);
				itemModel.DecreaseAmount (amount);

				// コスト演出
				var iconLauncher = SingletonBehaviour<IconLauncher>.Instance;
				iconLauncher.CreateFallProductIcon (pos, amount, mstRingItem.imagePath, null);

				// プレゼントに対する反応を終えた時点で閉じる
				Close ();
			};

			onItemRing (act);
		}
	}
}
