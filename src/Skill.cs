/*
 * Tracks a player's seven skill types by storing points per skill. Each level is derived from its
 * points through MstSkillPoint.LevelForPoint unless a level was set directly. Levels feed a
 * work-progress modifier, per-facility skill values and star labels, and SkillPointAddition adds
 * points and reports whether the level rose. Lookups by type switch over the same seven cases, and
 * any other value falls through to zero or an empty string.
 */
using System;
using UnityEngine;

public class Skill {
	/// <summary>
	/// BeginType and LastType alias Farming and Tailoring, and TypeCount takes the next value, 8. A
	/// loop from BeginType to LastType therefore visits all seven skills.
	/// </summary>
	public enum Type {
		BeginType = 1, Farming = 1,	Fishing = 2, Hunting = 3, Mining = 4, Smithing = 5, Cooking = 6, Tailoring = 7,
		LastType = 7, TypeCount
	}

	public int farmingPoint   = 0;
	public int fishingPoint   = 0;
	public int huntingPoint   = 0;
	public int miningPoint    = 0;
	public int smithingPoint  = 0;
	public int cookingPoint   = 0;
	public int tailoringPoint = 0;

	/// <summary>
	/// A non-null value, set through the level setters, replaces the point-based level. The setters
	/// take int, so once a level is set it stays pinned and no longer follows its points.
	/// </summary>
	private int?  _farmingLevel = null;
	private int?  _fishingLevel = null;
	private int?  _huntingLevel = null;
	private int?  _miningLevel = null;
	private int?  _smithingLevel = null;
	private int?  _cookingLevel = null;
	private int?  _tailoringLevel = null;

	public int FarmingLevel {
		get { return _farmingLevel != null ? (int)_farmingLevel : MstSkillPoint.LevelForPoint(Skill.Type.Farming, farmingPoint); }
		set { _farmingLevel = value; }
	}

	public int FishingLevel {
		get { return _fishingLevel != null ? (int)_fishingLevel : MstSkillPoint.LevelForPoint(Skill.Type.Fishing, fishingPoint); }
		set { _fishingLevel = value; }
	}

	public int HuntingLevel {
		get { return _huntingLevel != null ? (int)_huntingLevel : MstSkillPoint.LevelForPoint(Skill.Type.Hunting, huntingPoint); }
		set { _huntingLevel = value; }
	}

	public int MiningLevel {
		get { return _miningLevel != null ? (int)_miningLevel : MstSkillPoint.LevelForPoint(Skill.Type.Mining, miningPoint); }
		set { _miningLevel = value; }
	}

	public int SmithingLevel {
		get { return _smithingLevel != null ? (int)_smithingLevel : MstSkillPoint.LevelForPoint(Skill.Type.Smithing, smithingPoint); }
		set { _smithingLevel = value; }
	}

	public int CookingLevel {
		get { return _cookingLevel != null ? (int)_cookingLevel : MstSkillPoint.LevelForPoint(Skill.Type.Cooking, cookingPoint); }
		set { _cookingLevel = value; }
	}

	public int TailoringLevel {
		get { return _tailoringLevel != null ? (int)_tailoringLevel : MstSkillPoint.LevelForPoint(Skill.Type.Tailoring, tailoringPoint); }
		set { _tailoringLevel = value; }
	}

	// 作業進捗で利用する補正値を計算する
	public float CalculateModifier() {
		// Each level adds 4.5 percent, so a level sum of 10 gives 1 + 0.045 × 10 = 1.45.
		return 1.0f + 0.045f * (CookingLevel + FarmingLevel + FishingLevel + HuntingLevel + MiningLevel + SmithingLevel + TailoringLevel);
	}

  /// <summary>
  /// Returns the display label for a type. TypeCount or any other unlisted value gives an empty
  /// string.
  /// </summary>
  public static string GetName(Skill.Type type)
  {
    string NameString = string.Empty;
    switch (type) {
    case Skill.Type.Farming:
      NameString = "農作";
      break;
    case Skill.Type.Fishing:
      NameString = "釣り";
      break;
    case Skill.Type.Hunting:
      NameString = "狩り";
      break;
    case Skill.Type.Mining:
      NameString = "製錬";
      break;
    case Skill.Type.Smithing:
      NameString = "鍛冶";
      break;
    case Skill.Type.Cooking:
      NameString = "料理";
      break;
    case Skill.Type.Tailoring:
      NameString = "裁縫";
      break;
    }
    return NameString;
  }

	/// <summary>
	/// Levels 1 to 3 map to that many stars, and 0 gives an empty string. Any other value,
	/// negatives included, also gives an empty string and logs a warning.
	/// </summary>
	public static string GetSkillLevelText(int skillLevel) {
		string text;
		switch (skillLevel) {
		case 0:
			text = string.Empty;
			break;
		case 1:
			text = "☆";
			break;
		case 2:
			text = "☆☆";
			break;
		case 3:
			text = "☆☆☆";
			break;
		default:
			text = string.Empty;
			Debug.LogWarning("Skill Level Max Over!!!");
			break;
		}

		return text;
	}

	/// <summary>
	/// Takes the level for the facility's manneri check skill type and scales it by 10, so level 3
	/// gives 30. An unmatched type gives 0.
	/// </summary>
	public int SkillFor(MstFacility mstFacility) {
		int skillLevel = 0;
		switch (mstFacility.manneriCheckSkillType) {
		case Skill.Type.Farming:
			skillLevel = FarmingLevel;
			break;
		case Skill.Type.Fishing:
			skillLevel = FishingLevel;
			break;
		case Skill.Type.Hunting:
			skillLevel = HuntingLevel;
			break;
		case Skill.Type.Mining:
			skillLevel = MiningLevel;
			break;
		case Skill.Type.Smithing:
			skillLevel = SmithingLevel;
			break;
		case Skill.Type.Cooking:
			skillLevel = CookingLevel;
			break;
		case Skill.Type.Tailoring:
			skillLevel = TailoringLevel;
			break;
		}
		return skillLevel * 10;
	}

	public int GetSkillLevelInType(Skill.Type type) {
		int skillLevel = 0;
		switch (type) {
		case Skill.Type.Farming:
			skillLevel = FarmingLevel;
			break;
		case Skill.Type.Fishing:
			skillLevel = FishingLevel;
			break;
		case Skill.Type.Hunting:
			skillLevel = HuntingLevel;
			break;
		case Skill.Type.Mining:
			skillLevel = MiningLevel;
			break;
		case Skill.Type.Smithing:
			skillLevel = SmithingLevel;
			break;
		case Skill.Type.Cooking:
			skillLevel = CookingLevel;
			break;
		case Skill.Type.Tailoring:
			skillLevel = TailoringLevel;
			break;
		}

		return skillLevel;
	}

	/// <summary>
	/// Returns the raw stored points, with no override applied, unlike the level properties.
	/// </summary>
	public int GetSkillPointInType(Skill.Type type) {
		int skillPoint = 0;
		switch (type) {
		case Skill.Type.Farming:
			skillPoint = farmingPoint;
			break;
		case Skill.Type.Fishing:
			skillPoint = fishingPoint;
			break;
		case Skill.Type.Hunting:
			skillPoint = huntingPoint;
			break;
		case Skill.Type.Mining:
			skillPoint = miningPoint;
			break;
		case Skill.Type.Smithing:
			skillPoint = smithingPoint;
			break;
		case Skill.Type.Cooking:
			skillPoint = cookingPoint;
			break;
		case Skill.Type.Tailoring:
			skillPoint = tailoringPoint;
			break;
		}

		return skillPoint;
	}

	/// <summary>
	/// Compares the level before and after the addition. A level pinned through its setter does not
	/// move, so the result is then false no matter how many points are added.
	/// </summary>
	public bool SkillPointAddition(Skill.Type type, int gainedPoint) {
		bool isLevelUp = false;

		int skillLevelBeforeAddition = GetSkillLevelInType(type);
		switch (type) {
		case Skill.Type.Farming:
			farmingPoint += gainedPoint;
			break;
		case Skill.Type.Fishing:
			fishingPoint += gainedPoint;
			break;
		case Skill.Type.Hunting:
			huntingPoint += gainedPoint;
			break;
		case Skill.Type.Mining:
			miningPoint += gainedPoint;
			break;
		case Skill.Type.Smithing:
			smithingPoint += gainedPoint;
			break;
		case Skill.Type.Cooking:
			cookingPoint += gainedPoint;
			break;
		case Skill.Type.Tailoring:
			tailoringPoint += gainedPoint;
			break;
		}

		int skillLevelAfterAddition = GetSkillLevelInType(type);

		isLevelUp = skillLevelAfterAddition > skillLevelBeforeAddition;

		return isLevelUp;
	}

	/// <summary>
	/// Every 25 intelligence adds one more multiple of exp, and the cast drops the fraction: exp 7
	/// with intelligence 10 gives 1.4 × 7 = 9.8, returned as 9.
	/// </summary>
	public static int GainedSkillPoint(int exp, int intelligence) {
		return (int)((1 + intelligence/25.0)*exp);
	}
}
