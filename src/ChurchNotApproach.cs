/*
 * Row for an avatar with no active approach, used for the heartbroken, ready-to-match and
 * extend-seats states. The owner chooses the prefab, and that choice decides which of the three
 * buttons exists. Each button forwards the row and its avatar to the matching callback when one is
 * assigned.
 */
using UnityEngine;


public class ChurchNotApproach : ChurchContentBase
{
	[SerializeField]
	UILabel		diamondLabel;

	[SerializeField]
	NGUIAvatarIcon ownAvatarIcon;

    /// <summary>
    /// Avatars the infomation.
    /// </summary>
    /// <param name="n">表示する何番目か.</param>
    /// <param name="m">Avatar情報.</param>
	public void Initialize(int n, AvatarModel m, int? diamond = null)
    {
		base.Initialize(n, m);

		// The diamond label exists only on some prefabs, so a missing label is skipped.
		if (this.diamondLabel != null)
		{
			// ダイヤ必要情報
			if (diamond.HasValue)
			{
				// Shows the cost as a number, or a dash when no cost was given, as for the
				// heartbroken and ready-to-match rows.
				this.diamondLabel.text = diamond.ToString();
			}
			else
			{
				this.diamondLabel.text = "-";
			}
		}

		// Must follow the base Initialize, which is what sets ownControl.
		this.ownAvatarIcon.SetNGUIAvatar (this.ownControl);
    }

	public void OnArrangedMarriageButton()
	{
		if (this.onArrangedMarriageButton != null)
		{
			this.onArrangedMarriageButton (this, this.avatarModel);
		}
	}

	public void OnExtendInventoryButton()
	{
		if(this.onExtendInventoryButton != null)
		{
			this.onExtendInventoryButton(this, this.avatarModel);
		}
	}

    public void OnHeartBrokenButton()
    {
		if (this.onHeartBrokenButton != null)
		{
			this.onHeartBrokenButton (this, this.avatarModel);
		}
    }
}
