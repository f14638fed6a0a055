/*
 * Keeps the stored avatar records in step with the live avatar collection: records whose ids are
 * no longer present are dropped, and each avatar that has no record yet is set up once.
 */
using UnityEngine;
using System.Collections.Generic;

public class AvatarRecord : StorageRecord
{
	public const int VERSION = 1;

	public bool born;
	public int  farmingLevel;
	public int  fishingLevel;
	public int  huntingLevel;
	public int  miningLevel;
	public int  smithingLevel;
	public int  cookingLevel;
	public int  tailoringLevel;
}

public class AvatarStorage : BaseStorage<AvatarStorage, AvatarRecord>
{
	public override int GetVersion() { return AvatarRecord.VERSION; }
	
	public static void Update(AvatarCollection avatars) {
		var ids = new List<int>();
		avatars.ForEach((AvatarModel am) => { ids.Add(am.id.Value); });
		Cleanup(ids.ToArray());
		
		foreach (var avatar in avatars) {
			if (Exist(avatar.id.Value))
				continue;

			// An avatar aged 4 or more when first seen is marked as having already shown its
			// birth.
			if (avatar.Age >= 4)
				avatar.ShowedBorn = true;
			avatar.UpdateSkillRecord();
		}
	}
}
