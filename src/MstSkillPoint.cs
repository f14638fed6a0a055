/*
 * Stores skill point thresholds per skill type and level, with static queries over
 * Mst.Instance.mstSkillPoint that find thresholds, rows and levels.
 */
using System;

[Serializable]
public class MstSkillPoint
{
	public int id;
	
	public Skill.Type skillType;
	
	public int level;
	
	public int requiredPoint;


	/// <summary>
	/// Looks up the row for skillLevel + 1 and returns 0 when no such row exists, for example past
	/// the highest level.
	/// </summary>
	public static int NextLevelRequiredExpPoint(Skill.Type type, int skillLevel)
	{
		var mstPoint = Array.Find(
			Mst.Instance.mstSkillPoint, 
			delegate(MstSkillPoint msp) {
				return msp.skillType == type && skillLevel + 1 == msp.level;
			}
		);
		if (mstPoint != null) {
			return mstPoint.requiredPoint;
		}
		return 0;
	}


	public static MstSkillPoint FindBySkillTypeAndLv(Skill.Type type, int lv)
	{
		var data = Array.FindAll(
			Mst.Instance.mstSkillPoint,
			delegate(MstSkillPoint msp) {
				return msp.skillType == type;
			}
		);

		return Array.Find(
			data,
			delegate(MstSkillPoint msp) {
				return msp.level == lv;
			}
		);
	}


	public static MstSkillPoint[] FindBySkillType(Skill.Type type)
	{
		return Array.FindAll(
			Mst.Instance.mstSkillPoint,
			delegate(MstSkillPoint msp) {
				return msp.skillType == type;
			}
		);
	}


	/// <summary>
	/// Scans every row, so array order does not matter, and keeps the highest level whose
	/// requiredPoint fits. For example, thresholds of 0 at level 1, 100 at level 2 and 250 at level
	/// 3 with point 120 give level 2. It returns 0 when no row fits.
	/// </summary>
	public static int LevelForPoint(Skill.Type type, int point)
	{
		var lv = 0;

		foreach (var skill in Mst.Instance.mstSkillPoint) {
			if (skill.skillType == type && skill.requiredPoint <= point && lv < skill.level) {
				lv = skill.level;
			}
		}
		
		return lv;
	}


	public static MstSkillPoint FindMaximumLevel(Skill.Type type)
	{
		var mstPoints = Array.FindAll(
			Mst.Instance.mstSkillPoint,
			delegate(MstSkillPoint msp) {
				return msp.skillType == type;
			}
		);

		// Indexes the first match directly, so the type must have at least one row.
		var maximum = mstPoints[0];
		foreach (var point in mstPoints) {
			if (maximum.level < point.level) {
				maximum = point;
			}
		}

		return maximum;
	}
}
