/*
 * Dialog offering two ways to ring for the stored avatar: a plain ring, and a paid ring whose
 * crystal cost is set by Initialize and shown on the label. Both buttons close the window before
 * any callback runs.
 */
using UnityEngine;

public class ChurchSelectRingWindow : WindowUI
{
	#region SerializeFields

	[SerializeField]
	UILabel label;

	#endregion

	#region Public Methods

	public System.Action<AvatarModel> onRing;
	public System.Action<AvatarModel, System.Action<int, Vector3>> onExpensiveRing;

	AvatarModel avatarModel;
	int needCrystal;

	public void Initialize (AvatarModel avatar, int crystal)
	{
		avatarModel = avatar;
		needCrystal = crystal;
		label.text = needCrystal.ToString ();
	}

	public void OnRingButton ()
	{
		Close ();
		if (onRing != null) {
			onRing (avatarModel);
		}
	}

	public void OnExpensiveRingButton ()
	{
		Close ();
		// The paid callback runs only inside the TryConsumeCrystal continuation, and it receives a
		// wrapper around that continuation's apply method. No failure action is passed, so this
		// window does nothing further when consumption does not go ahead.
		SingletonBehaviour<GameController>.Instance.TryConsumeCrystal (needCrystal, applyMethod => {
			if (onExpensiveRing != null) {
				// apply時のダイヤモンド減少Animationのために座標も内包して返す
				System.Action<int, Vector3> t = (amount, pos) => { applyMethod (amount, pos); };
				onExpensiveRing (avatarModel, t);
			}
		}, null);
	}

	#endregion

}
