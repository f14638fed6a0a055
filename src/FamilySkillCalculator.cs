using System.Collections.Generic;

/// <summary>
/// 家族のスキルレベル
/// A family's level in a skill is the highest level any of the given avatars holds in it, so a
/// recipe or school needing a skill is open when one member has it. With no avatars every skill
/// reads 0.
/// </summary>
public class FamilySkillCalculator
{
	private readonly Dictionary<Skill.Type, int> levels = new Dictionary<Skill.Type, int>();

	public FamilySkillCalculator(IEnumerable<AvatarModel> avatars)
	{
		for (var type = Skill.Type.BeginType; type <= Skill.Type.LastType; type++)
		{
			levels[type] = 0;
		}
		foreach (AvatarModel avatar in avatars)
		{
			for (var type = Skill.Type.BeginType; type <= Skill.Type.LastType; type++)
			{
				int level = avatar.skill.GetSkillLevelInType(type);
				if (level > levels[type])
				{
					levels[type] = level;
				}
			}
		}
	}

	/// <summary>
	/// A type outside the seven skills reads 0, as Skill.GetSkillLevelInType does.
	/// </summary>
	public int this[Skill.Type type]
	{
		get
		{
			int level;
			return levels.TryGetValue(type, out level) ? level : 0;
		}
	}

	/// <summary>
	/// Indexed by the Skill.Type value, 1 (Farming) to 7 (Tailoring).
	/// </summary>
	public int this[int type]
	{
		get { return this[(Skill.Type)type]; }
	}
}
