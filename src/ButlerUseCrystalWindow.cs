/*
 * A confirm dialog that shows the butler avatar and a crystal cost, built through
 * ConfirmDialog.Generate with its own prefab. The cost is either fixed or, when a RemainingCounter
 * is given, recomputed from it every frame, and the window closes itself once the counter
 * completes. Pressing OK locks the buttons and asks GameController to consume the cost. On success
 * the caller's onUseCrystal receives an apply callback that must be invoked to finish, unlock and
 * close. On failure the buttons just unlock, and onOK is not the hook to use here.
 */
using System;
using UnityEngine;

public class ButlerUseCrystalWindow : ConfirmDialog
{
	public Action<Action<int, Vector3>> onUseCrystal;

	[SerializeField]
	private GameObject NGUIAvatar;

	[SerializeField]
	private UILabel crystalAmounLabel;

	private RemainingCounter counter;

	private int needCrystal;

	public static ButlerUseCrystalWindow GenerateDialog(RemainingCounter counter, string message, string okString, string cancelString = null)
	{
		ConfirmDialog confirmDialog = ConfirmDialog.Generate(message, okString, cancelString, "ButlerUseCrystalWindow");
		ButlerUseCrystalWindow component = confirmDialog.GetComponent<ButlerUseCrystalWindow>();
		component.Initialize(counter);
		return component;
	}

	public static ButlerUseCrystalWindow GenerateDialog(int needCrystalCount, string message, string okString, string cancelString = null)
	{
		ConfirmDialog confirmDialog = ConfirmDialog.Generate(message, okString, cancelString, "ButlerUseCrystalWindow");
		ButlerUseCrystalWindow component = confirmDialog.GetComponent<ButlerUseCrystalWindow>();
		component.Initialize(needCrystalCount);
		return component;
	}

	/// <summary>
	/// Keeps the counter so the OK handler and Update can recompute the cost later, then seeds the
	/// label from its current amount.
	/// </summary>
	private void Initialize(RemainingCounter counter)
	{
		this.counter = counter;
		Initialize(counter.CalculateAmountOfCrystal());
	}

	private void Initialize(int needCrystalCount)
	{
		AvatarManager.Instance.AcquireNGUIAvatar(AvatarModel.Dummy.Butler, NGUIAvatar, 0, false, false);
		crystalAmounLabel.text = needCrystalCount.ToString();
		needCrystal = needCrystalCount;
	}

	public override void OnOKButtonClicked()
	{
		if (onOK != null)
		{
			Debug.LogError("Invalid onOK delegate. Instead use onUseCrystal.");
		}
		LockButtons();
		// The cost is recomputed at click time because the counter's amount changes over time.
		if (counter != null)
		{
			needCrystal = counter.CalculateAmountOfCrystal();
		}
		GameController.Instance.TryConsumeCrystal(needCrystal, delegate(Action<int, Vector3> applyMethod)
		{
			if (onUseCrystal != null)
			{
				if (counter != null)
				{
					// The counter's timer is stopped before handing over the apply callback, so
					// the cost no longer moves during the spend.
					RemainingTimeExecuter.StopTimer(counter);
				}
				Action<int, Vector3> obj = delegate(int amount, Vector3 pos)
				{
					applyMethod(amount, pos);
					UnlockButtons();
					Close();
				};
				// Disabling the component stops Update, so the label refresh and the auto-close no
				// longer run while the caller handles the spend.
				base.enabled = false;
				onUseCrystal(obj);
			}
		}, delegate
		{
			UnlockButtons();
		});
	}

	/// <summary>
	/// Disables the component first so Update cannot refresh the label or call Close again while
	/// the window is closing.
	/// </summary>
	public override void Close(bool animation)
	{
		base.enabled = false;
		base.Close(animation);
	}

	/// <summary>
	/// Lets the caller release the locked buttons if it never invokes the apply callback.
	/// </summary>
	public void CancelUseCrystal()
	{
		UnlockButtons();
	}

	private void Update()
	{
		if (counter != null)
		{
			needCrystal = counter.CalculateAmountOfCrystal();
			crystalAmounLabel.text = needCrystal.ToString();
			if (counter.IsCompleted())
			{
				Close();
			}
		}
	}
}
