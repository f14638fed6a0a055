/*
 * Master record for a trait colour, holding an RGB value packed into one int. Getters split that
 * value into channels and a Unity Color. Finders search Mst.Instance.mstAvatarTraitColor by id or
 * by category and RGB. ConvertToUsingTraitCategory maps back hair, eyebrow and beard onto
 * FrontHair.
 */
using UnityEngine;
using System;

[Serializable]
public class MstAvatarTraitColor {
	public int id;
	public MstAvatarTrait.Category category;
	public string name;
	public int dominance;
	public int rgb;
	public string imagePath;
	public int crystal;

	public string ResourcePath {
		get {
			return (this.imagePath);
		}
	}

	public string FileNameFormatResourcePath
	{
		get {
			// The path must be numeric; "3" becomes "03".
			var num = int.Parse (imagePath);
			return (string.Format ("{0:00}", num));
		}
	}

	public int Red{
		get {
			// For rgb 0x336699, Red is 0x33 (51), Green 0x66 (102) and Blue 0x99 (153).
			return ((rgb & 0xff0000) >> 16);
		}
	}
	public int Green{
		get {
			return ((rgb & 0xff00) >> 8);
		}
	}
	public int Blue{
		get {
			return ((rgb & 0xff));
		}
	}
	public Color Color{
		get {
			// Each channel is scaled to 0–1, e.g. 51 / 255 = 0.2.
			return (new Color ((float)Red / 255, (float)Green/255, (float)Blue/255));
		}
	}

	public static MstAvatarTraitColor FindByID(int? id)
	{
		// A null id matches nothing, so the result is null rather than the row with id 0.
		return Array.Find(Mst.Instance.mstAvatarTraitColor, (trait) => (trait.id == id.GetValueOrDefault() && id != null));
	}

	public static MstAvatarTraitColor FindByRGB(MstAvatarTrait.Category category, int? rgb)
	{
		return Array.Find(Mst.Instance.mstAvatarTraitColor, (trait) => (trait.category == category && trait.rgb == rgb.GetValueOrDefault() && rgb != null));
	}

	public static MstAvatarTrait.Category ConvertToUsingTraitCategory(MstAvatarTrait.Category cat)
	{
        // Back hair, eyebrow and beard are mapped to FrontHair; every other category is returned
        // unchanged.
        if (cat == MstAvatarTrait.Category.BackHair ||
            cat == MstAvatarTrait.Category.EyeBrow ||
            cat == MstAvatarTrait.Category.Beard)
        {
            return MstAvatarTrait.Category.FrontHair;
        }
		return (cat);
	}
}
