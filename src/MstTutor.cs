/// <summary>
/// Describes the tutors, one for each category that Generate builds: Vitality, Intelligence, Charm
/// and Tamamushi. Generate creates a new array on each call, filling name, description and text
/// from Localization with keys built from the category, so the strings follow the language active
/// at that call. The AvatarModel property and CategoryToNPCAvatar map a category to its teacher in
/// AvatarModel.Dummy and NPCAvatar. For an unlisted category, the property returns null, while the
/// static method falls back to NPCAvatar.Butler.
/// </summary>
public class MstTutor
{
	public MstTutorCategory category;
	
	public string name;
	
	public string description;
	
	public string text;


	public MstTutor(MstTutorCategory category, string name, string description, string text) {
		this.category    = category;
		this.name        = name;
		this.description = description;
		this.text        = text;
	}


	public static MstTutor[] Generate()
	{
		MstTutor[] mstTutors = new MstTutor[] {
			new MstTutor(
				MstTutorCategory.Vitality,
				Localization.Get("Mst.Tutor.Name.Vitality"),
				Localization.Get("Mst.Tutor.Description.Vitality"),
				Localization.Get("Mst.Tutor.Text.Vitality")
			),
			new MstTutor(
				MstTutorCategory.Intelligence,
				Localization.Get("Mst.Tutor.Name.Intelligence"),
				Localization.Get("Mst.Tutor.Description.Intelligence"),
				Localization.Get("Mst.Tutor.Text.Intelligence")
			),
			new MstTutor(
				MstTutorCategory.Charm,
				Localization.Get("Mst.Tutor.Name.Charm"),
				Localization.Get("Mst.Tutor.Description.Charm"),
				Localization.Get("Mst.Tutor.Text.Charm")
			),
			new MstTutor(
				MstTutorCategory.Tamamushi,
				Localization.Get("Mst.Tutor.Name.Tamamushi"),
				Localization.Get("Mst.Tutor.Description.Tamamushi"),
				Localization.Get("Mst.Tutor.Text.Tamamushi")
			)
		};
		return mstTutors;
	}


	public AvatarModel AvatarModel {
		get {
			switch(category) {
			case MstTutorCategory.Vitality:
				return AvatarModel.Dummy.PhysicalTeacher;
			case MstTutorCategory.Charm:
				return AvatarModel.Dummy.CharmTeacher;
			case MstTutorCategory.Intelligence:
				return AvatarModel.Dummy.BrainTeacher;
			case MstTutorCategory.Tamamushi:
				return AvatarModel.Dummy.AlmightyTeacher;
				
			default:
				return null;
			}
		}
	}


	public static NPCAvatar CategoryToNPCAvatar(MstTutorCategory category)
	{
		switch (category) {
		case MstTutorCategory.Vitality:
			return NPCAvatar.PhysicalTeacher;
		case MstTutorCategory.Charm:
			return NPCAvatar.CharmTeacher;
		case MstTutorCategory.Intelligence:
			return NPCAvatar.BrainTeacher;
		case MstTutorCategory.Tamamushi:
			return NPCAvatar.AlmightyTeacher;
		default:
			return NPCAvatar.Butler;
		}
	}
}
