/*
 * Steps the prologue animation by taps. Next fires the Animator's Tap trigger and clears onTapFlg,
 * so further taps are ignored until TapOnOK sets the flag again. PrologueFinish forwards to
 * OnFinish.
 */
using UnityEngine;

public class PrologueView : BaseUI
{

	#region UI

	[SerializeField]
	private Animator prologueAnim;

	#endregion

	#region Public Method

	public System.Action OnNext;
	public System.Action OnFinish;

	#endregion

	#region Private Field

	[SerializeField]
	private bool onTapFlg = true;

	#endregion

	#region Action

	public void Next ()
	{
		if (!onTapFlg)
			return;
		prologueAnim.SetTrigger ("Tap");
		onTapFlg = false;
	}

	public void TapOnOK ()
	{
		onTapFlg = true;
	}

	public void PrologueFinish ()
	{
		if (OnFinish != null) {
			OnFinish ();
		}
	}

	#endregion
}
