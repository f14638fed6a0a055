/*
 * Places a donation tile with a butler avatar mockup. A tap at home opens a DonationWindow for its
 * unbestowed models, once TutorialManager has handled the supplemental avatar-marry tutorial step.
 * Generate or the UnbestowedModel setter must supply the array before such a tap, because the tap
 * reads its Length.
 */
using UnityEngine;

public class Donation : TileObject
{
	private UnbestowedModel[] unbestoweds;
	private DonationWindow donationWindow;
	public string tapSe = string.Empty;
	public UnbestowedModel[] UnbestowedModel {
		get { return unbestoweds; }
		set { unbestoweds = value; }
	}

	public static Donation Generate (UnbestowedModel[] unbestoweds, Prefab prefab, GridUV uv, bool front, bool left)
	{
		Donation instance = SingletonBehaviour<IngameTerritory>.Instance.Instantiate<Donation> (prefab);
		instance.unbestoweds = unbestoweds;

		// Avatar
		var avatarControl = SingletonBehaviour<NPCAvatarManager>.Instance.GenerateMockup (NPCAvatar.Butler);
		Util.Reparent (instance.gameObject, avatarControl.gameObject);

		instance.transform.position = TerritorySettings.transformToXY (uv);
		avatarControl.SetDirection (front, left);
		avatarControl.ChangeLayerByAttribute ();

		return instance;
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

		SingletonBehaviour<TutorialManager>.Instance.InsertSupplementTutorialBeforeTask (
			SupplementalTutorialModel.Categories.AvatarMarry, () => {
				// The cached window blocks a second one while it exists. Unity's overloaded ==
				// treats a destroyed window as null, so a later tap can open a fresh one.
				if (donationWindow == null) {
					donationWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<DonationWindow> ("DonationWindow");
					donationWindow.Initialize (unbestoweds,this);
				}
			},
			unbestoweds.Length > 0);
	}
}
