/*
 * Fills one avatar status panel from an AvatarModel: the name, the localized age text, the gender
 * sprites, four ability labels and seven rows of skill stars. Initialize is the entry point and
 * calls the two private helpers in turn. Abilities show as raw numbers only when the avatar is
 * clarified or the caller passes isOb. Otherwise they show the model's own text properties.
 */
using UnityEngine;

public class AvatarStatusView : MonoBehaviour {

	[SerializeField] private UILabel nameLabel;
	[SerializeField] private UILabel ageLabel;
	[SerializeField] private UISprite maleSprite;
	[SerializeField] private UISprite femaleSprite;
	[SerializeField] private UILabel vitalityLabel;
	[SerializeField] private UILabel intelligenceLabel;
	[SerializeField] private UILabel charmLabel;
	[SerializeField] private UILabel personalityLabel;
	[SerializeField] private LevelStars farmingStars;
	[SerializeField] private LevelStars fishingStars;
	[SerializeField] private LevelStars huntingStars;
	[SerializeField] private LevelStars miningStars;
	[SerializeField] private LevelStars smithingStars;
	[SerializeField] private LevelStars cookingStars;
	[SerializeField] private LevelStars tailoringStars;


	public void Initialize (AvatarModel avatar, bool isOb)
	{
		nameLabel.text = avatar.name;
		var age = avatar.AgeToString ();
		ageLabel.text = Localization.Format ("Common.Avatar.AgeText", age);

		// Each sprite is toggled from its own flag, so the panel shows whatever the model reports
		// for IsMale and IsFemale.
		maleSprite.enabled = avatar.IsMale;
		femaleSprite.enabled = avatar.IsFemale;

		SetAbilityLabels (avatar, isOb);
		SetSkillLevelStars (avatar.skill);
	}


	private void SetAbilityLabels (AvatarModel avatar, bool isOb)
	{
		var isClarified = avatar.clarified;
		var ability = avatar.ability;

		// Either flag is enough. For example, with clarified false and isOb true, vitality still
		// appears as its digits.
		if (isClarified || isOb) {
			vitalityLabel.text = ability.vitality.ToString ();
			intelligenceLabel.text = ability.intelligence.ToString ();
			charmLabel.text = ability.charm.ToString ();
			personalityLabel.text = ability.personality.ToString ();
		} else {
			// The wording of these texts is decided in AvatarModel, not here.
			vitalityLabel.text = avatar.VitalityText;
			intelligenceLabel.text = avatar.IntelligenceText;
			charmLabel.text = avatar.CharmText;
			personalityLabel.text = avatar.PersonalityText;
		}
	}
		
	/// <summary>
	/// Each LevelStars row gets one level from the same Skill, and SetSprites turns that level into
	/// sprites.
	/// </summary>
	private void SetSkillLevelStars (Skill skill)
	{
		farmingStars.SetSprites (skill.FarmingLevel);
		fishingStars.SetSprites (skill.FishingLevel);
		huntingStars.SetSprites (skill.HuntingLevel);
		miningStars.SetSprites (skill.MiningLevel);
		smithingStars.SetSprites (skill.SmithingLevel);
		cookingStars.SetSprites (skill.CookingLevel);
		tailoringStars.SetSprites (skill.TailoringLevel);
	}
}
