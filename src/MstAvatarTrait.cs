/*
 * Master record for an avatar face or hair part, whose per-gender image path holds a number. That
 * number is zero-padded to build thumbnail resource paths. Static finders search
 * Mst.Instance.mstAvatarTrait by id, image path or category. Front and back hair are matched as
 * pairs through setHair and the two image paths.
 */
using System;

[Serializable]
public class MstAvatarTrait {
	public enum Category
	{
		Face=0,
		Eye,
		Mouth,
		FrontHair,
		BackHair,
		EyeBrow,
		Beard,
	}

	public int id;
	public Category category;
	public int style;
	public int dominance;
	public bool setHair;
	public string name;
	public string maleImagePath;
	public string femaleImagePath;
	public int crystal;
    
    /// <summary>
    /// Thumbnails sit under this folder, in a subfolder named by CategoryName.
    /// </summary>
    private const string thumbnailBasePath = "Thumbnail/Traits";
    public string ResourcePath(AvatarModel.Gender gender)
	{
        if (gender == AvatarModel.Gender.Male)
        {
		    return this.maleImagePath;
		} else
        {
            return this.femaleImagePath;
        }
	}

	public string FileNameFormatResourcePath(AvatarModel.Gender gender)
	{
		// int.Parse requires the image path to be numeric and throws otherwise; "7" becomes "007".
		var num = int.Parse (ResourcePath (gender));
		return (string.Format ("{0:000}", num));
	}

	public string ThumbnailMaleResourcePath
	{
		get {
            var ext = "";
            if (this.category == Category.FrontHair)
            {
                ext = "_F";
            } else
                if (this.category == Category.BackHair)
            {
                ext = "_B";
            }

            // For male front hair with path "12" the result is
            // "Thumbnail/Traits/hair/m_0_hair_012_00_F_thumb"; categories other than front and
            // back hair get no suffix.
            var fileName = string.Format("m_0_{0}_{1}_00{2}_thumb", CategoryName(), FileNameFormatResourcePath(AvatarModel.Gender.Male), ext);
            return (MstAvatarTrait.thumbnailBasePath + "/" + CategoryName() + "/" + fileName);
		}
	}
	public string ThumbnailFeMaleResourcePath
	{
		get {
            var ext = "";
            if (this.category == Category.FrontHair)
            {
                ext = "_F";
            }
            else if (this.category == Category.BackHair)
            {
                ext = "_B";
            }

            var fileName = string.Format("f_0_{0}_{1}_00{2}_thumb", CategoryName(), FileNameFormatResourcePath(AvatarModel.Gender.Female), ext);
            return (MstAvatarTrait.thumbnailBasePath + "/" + CategoryName() + "/" + fileName);
        }
	}

	/// <summary>
	/// Front and back hair both map to "hair"; Face gives "base" only with the Body option and
	/// "head" otherwise, which is what the thumbnail paths use.
	/// </summary>
	public string CategoryName(AvatarModel.Traits.Option option = AvatarModel.Traits.Option.None)
	{
		switch (this.category)
		{
            case Category.BackHair:
                return "hair";
            case Category.Beard:
                return "beard";
            case Category.Eye:
                return "eye";
            case Category.EyeBrow:
                return "eyebrow";
            case Category.Face:
                if (option == AvatarModel.Traits.Option.Body)
                {
                    return "base";
                }
                return "head";
            case Category.FrontHair:
                return "hair";
            case Category.Mouth:
                return "mouth";
            default:
                return string.Empty;
		}
	}

	public static MstAvatarTrait FindByID(int id)
	{
		return Array.Find(Mst.Instance.mstAvatarTrait, (trait) => trait.id == id);

	}
	/// <summary>
	/// The category is taken from the caller, so this finds any category by male image path.
	/// </summary>
	public static MstAvatarTrait HairFindByMaleImagePath(MstAvatarTrait.Category tagetCategory, string imagePath)
	{
		return Array.Find(Mst.Instance.mstAvatarTrait, (trait) => trait.maleImagePath == imagePath && trait.category == tagetCategory);

	}
	public static MstAvatarTrait HairFindByFemaleImagePath(MstAvatarTrait.Category tagetCategory, string imagePath)
	{
		return Array.Find(Mst.Instance.mstAvatarTrait, (trait) => trait.femaleImagePath == imagePath && trait.category == tagetCategory);
    }
	public static MstAvatarTrait[] FindAllByCategory(MstAvatarTrait.Category tagetCategory, bool setHair = false)
	{
		// Only hair categories are filtered by setHair; for the others the flag is ignored.
		if (tagetCategory == Category.FrontHair || tagetCategory == Category.BackHair) {
			return Array.FindAll (Mst.Instance.mstAvatarTrait, (trait) => (trait.category == tagetCategory && trait.setHair == setHair));
		}
		return Array.FindAll(Mst.Instance.mstAvatarTrait, (trait) => trait.category == tagetCategory);
	}

	/// <summary>
	/// Finds the other half of a hair pair with the same setHair and both image paths; a non-hair
	/// trait returns itself, and an unmatched hair trait returns null.
	/// </summary>
	public MstAvatarTrait FindByOtherPairHairTrait
	{
		get {
			if (this.category == Category.FrontHair) {
				return Array.Find (Mst.Instance.mstAvatarTrait, 
					(trait) => (trait.category == Category.BackHair && trait.setHair == setHair && trait.maleImagePath == this.maleImagePath && trait.femaleImagePath == this.femaleImagePath));
			} else if (this.category == Category.BackHair) {
				return Array.Find (Mst.Instance.mstAvatarTrait,
					(trait) => (trait.category == Category.FrontHair && trait.setHair == setHair && trait.maleImagePath == this.maleImagePath && trait.femaleImagePath == this.femaleImagePath));
			}
			return (this);
		}
	}
}
