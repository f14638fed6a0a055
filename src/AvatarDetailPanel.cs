using UnityEngine;

/// <summary>
/// The portrait of the avatar detail screens. Besides the portrait it shows the marriage-seeking
/// badge as it changes and the gain of a power-up item.
/// </summary>
public class AvatarDetailPanel : AvatarPanel
{
	[SerializeField]
	private UILabel powerUpLabel;

	/// <summary>
	/// Plays the seeking badge again after the seek-marriage toggle has changed.
	/// </summary>
	public void UpdateLookingPartnerIcon()
	{
		uiAvatar.UpdateKonkatuIcon();
	}

	/// <summary>
	/// Shows what an item raised, e.g. "知力 +5". A value of 0 shows the name alone.
	/// </summary>
	public void ShowPowerUpEffect(string label, int value)
	{
		powerUpLabel.text = value > 0 ? string.Format("{0} +{1}", label, value) : label;
		powerUpLabel.gameObject.SetActive(true);
		Effect effect = powerUpLabel.GetComponent<Effect>();
		if (effect != null)
		{
			effect.Show();
		}
	}
}
