/*
 * Builds one row of the retire window: the skill name plus two SkillStars made from the shared
 * prefab, set to the level before and after retirement.
 */
using System;
using UnityEngine;

public class RetireSkillItem : MonoBehaviour {
    [SerializeField] private GameObject beforeSkillPos;
    [SerializeField] private GameObject afterSkillPos;
    [SerializeField] private UILabel    label;
    public void ReceiveSettings(Skill.Type type, int beforeLevel, int afterLevel)
    {
        label.text = Skill.GetName(type);
        var beforeSkillStar = GenerateStars(beforeSkillPos);
        beforeSkillStar.ReceiveSettings(beforeLevel);
        var afterSkillStar = GenerateStars(afterSkillPos);
        afterSkillStar.ReceiveSettings(afterLevel);
    }

    private SkillStars GenerateStars(GameObject skillPos)
    {
        // Makes a new instance on each call, so calling ReceiveSettings again adds more stars
        // rather than replacing the old ones.
        var obj = Util.InstantiateTo(skillPos, SingletonBehaviour<SharedPrefab>.Instance.Find("SkillStars"));
        return obj.GetComponent<SkillStars>();
    }
}
