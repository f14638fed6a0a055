/*
 * Plain serializable data holders. AvatarDNAComponent pairs a part category with its DNA trait and
 * its current trait and color masters, and BeforeDNAPartImage groups the display objects for one
 * category.
 */
using UnityEngine;

/// <summary>
/// AvatarDNAの部位コンポーネントクラス
/// </summary>
[System.Serializable]
public class AvatarDNAComponent
{
	public MstAvatarTrait.Category      category;    // 部位
	public DNAManipulate.DNARelativeMerits dna;          // DNA特性
	public MstAvatarTrait               mstTrait;    // 現在の特性
	public MstAvatarTraitColor          mstColor;    // 現在の色
}


[System.Serializable]
public class BeforeDNAPartImage
{
	public MstAvatarTrait.Category      category;
	public GameObject avatarParts;
	public GameObject genderView;
	public UISprite[] colorView;
}
