/*
 * Describes one skill curriculum's costs and rewards, with first-match lookups over
 * Mst.Instance.mstSkillCurriculum that return null when nothing matches.
 */
using System;

[Serializable]
public class MstSkillCurriculum
{
	public int id;
	
	public string name;
	
	public Skill.Type skillType;
	
	public int skillLevel;
	
	public int requiredMoney;
	
	public int gainedSkillPoint;
	
	public int requiredDuration;
	
	public int requiredCrystal;


	public static MstSkillCurriculum FindByID(int id)
	{
		return Array.Find(
			Mst.Instance.mstSkillCurriculum,
			delegate(MstSkillCurriculum skillCurriculum) {
				return skillCurriculum.id == id;
			}
		);
	}


	/// <summary>
	/// Matches the given level exactly and adds no +1, unlike
	/// MstSkillPoint.NextLevelRequiredExpPoint.
	/// </summary>
	public static MstSkillCurriculum FindByNextLevelCurriculum(Skill.Type type, int level)
	{
		return Array.Find(
			Mst.Instance.mstSkillCurriculum,
			delegate(MstSkillCurriculum skillCurriculum) {
				return skillCurriculum.skillLevel == level && skillCurriculum.skillType == type;
			}
		);
	}
}
