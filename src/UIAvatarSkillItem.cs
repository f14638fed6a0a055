/*
 * Builds one skill row: the label gets the skill's name, and a SkillStars instance, created from
 * the shared prefab under skillPos, receives the family and personal levels and their "other"
 * flags.
 */
using UnityEngine;

public class UIAvatarSkillItem : MonoBehaviour {
	#region エディタで設定する
	[SerializeField]
	private UILabel label;

	[SerializeField]
	private GameObject skillPos;
	#endregion

	public void ReceiveSettings(Skill.Type type, int familyLevel, bool otherFamily, int personalLevel, bool other){
		label.text = Skill.GetName(type);
		var skillStars = this.GenerateStars(skillPos);
		skillStars.ReceiveSettings(familyLevel, otherFamily, personalLevel, other);
	}

	private SkillStars GenerateStars(GameObject posObj){
		var skillObj = Util.InstantiateTo(posObj, SingletonBehaviour<SharedPrefab>.Instance.Find("SkillStars"));
		return skillObj.GetComponent<SkillStars>();
	}
}
