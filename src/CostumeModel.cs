/*
 * Represents an owned costume by its costume and color ids, resolves the matching master records
 * lazily, and builds thumbnail and icon resource paths from them. Static helpers group costume
 * arrays first by costume id and then by color, and read a gender from a path's file name. Index
 * and Inventory fetch arrays from the costumes API. Change sends a PATCH that puts this costume on
 * an avatar.
 */
using System;
using System.Collections.Generic;

public class CostumeModel : BaseModel
{
	// MstCostume.rarity values; 0 is the basic costume of a gender.
	public enum Rarity { N = 1, R, SR, SSR, UGN_N, UGN_R, UGN_SR, UGN_SSR, UGN_LR }

	public int userId;
	public int? avatarId;
	public int mstCostumeId;
	public int mstCostumeColorId;

	MstCostume mstCostume = null;
	MstCostumeColor mstCostumeColor = null;

	static readonly string ResourcePath = "/api/costumes";

	public MstCostume MstCostume
	{
		get
		{
			// Caches the lookup; a null result is looked up again on the next read.
			if (mstCostume == null) mstCostume = MstCostume.FindByID(mstCostumeId);
			return mstCostume;
		}
		set { mstCostume = value; }
	}

	public MstCostumeColor MstCostumeColor
	{
		get
		{
			if (mstCostumeColor == null) mstCostumeColor = MstCostumeColor.FindByID(mstCostumeColorId);
			return mstCostumeColor;
		}
		set { mstCostumeColor = value; }
	}

	/// <summary>
	/// Groups models by mstCostumeId into one list per id, keeping input order within each list; a
	/// null array throws in the foreach.
	/// </summary>
	public static Dictionary<int, List<CostumeModel>> AssortmentCostumePattern(CostumeModel[] modelList)
	{
		Dictionary<int, List<CostumeModel>> justArrangedCostumes = new Dictionary<int, List<CostumeModel>>();
		foreach (CostumeModel model in modelList)
		{
			if (!justArrangedCostumes.ContainsKey(model.mstCostumeId))
				justArrangedCostumes.Add(model.mstCostumeId, new List<CostumeModel>());
			
			justArrangedCostumes[model.mstCostumeId].Add(model);
		}
		
		return justArrangedCostumes;
	}
	
	/// <summary>
	/// Splits each costume-id group by mstCostumeColorId and flattens the result, so every inner
	/// list shares one costume and one color. Example: (5,1), (5,2), (5,1), (7,1) gives three
	/// lists: two models of 5/1, one of 5/2 and one of 7/1.
	/// </summary>
	public static List<List<CostumeModel>> AssortmentCostumeColor(CostumeModel[] modelList)
	{
		Dictionary<int, List<CostumeModel>> justArrangedCostumes = AssortmentCostumePattern(modelList);
		List<List<CostumeModel>> arrangedCostumes = new List<List<CostumeModel>>();
		
		List<int> keys = new List<int>();
		foreach (int key in justArrangedCostumes.Keys) {
			keys.Add(key);
		}
		
		for (int j = 0; j < keys.Count; ++j)
		{
			Dictionary<int, List<CostumeModel>> seventhArrangedCostumes = new Dictionary<int, List<CostumeModel>>();
			List<CostumeModel> sameIdCostumes = justArrangedCostumes[keys[j]];
			
			foreach (CostumeModel model in sameIdCostumes)
			{
				if (!seventhArrangedCostumes.ContainsKey(model.mstCostumeColorId))
					seventhArrangedCostumes.Add(model.mstCostumeColorId, new List<CostumeModel>());
				
				seventhArrangedCostumes[model.mstCostumeColorId].Add(model);
			}
			
			foreach (KeyValuePair<int, List<CostumeModel>> pair in seventhArrangedCostumes)
			{
				arrangedCostumes.Add(pair.Value);
			}
			
			// Clear only empties the dictionary; the lists already added to arrangedCostumes stay
			// intact.
			seventhArrangedCostumes.Clear();
		}
		
		return arrangedCostumes;
	}

	public string ThumbnailPath(bool colorSelect=true)
	{
		// With a resolved color, the color's file-name part becomes the third piece: prefix P,
		// costume part F and color part C give Thumbnail/Costume/PF/PF_C_thumb. Otherwise the
		// fixed _10 suffix is used.
		if (colorSelect && this.MstCostumeColor != null) {
			return string.Format("Thumbnail/Costume/{0}{1}/{0}{1}_{2}_thumb",
				this.MstCostume.GenderPrefix(),
				this.MstCostume.FileNameFormatResourcePath,
				this.MstCostumeColor.FileNameFormatResourcePath
			);
		} else {
			return string.Format("Thumbnail/Costume/{0}{1}/{0}{1}_10_thumb",
				this.MstCostume.GenderPrefix(),
				this.MstCostume.FileNameFormatResourcePath			
			);
		}
	}

	public static string ThumbnailPath(int mstCostumeId, int mstCostumeColorId = 0)
	{
		CostumeModel model = new CostumeModel();
		model.mstCostumeId = mstCostumeId;
		model.mstCostumeColorId = mstCostumeColorId;
		
		// Color id 0 skips the color lookup and takes the _10 thumbnail.
		if (mstCostumeColorId == 0) {
			return model.ThumbnailPath(false);
		} else {
			return model.ThumbnailPath();
		}
	}

	public static void Index(Action<CostumeModel[]> Callback)
	{
		System.Action<CostumeModel[]> onGet = (CostumeModel[] models) => {
			if (Callback != null) { Callback(models); };
		};
		Net.HTTP.GetAndParse(ResourcePath, null, onGet);
	}

	public static void Inventory(Action<CostumeModel[]> Callback)
	{
		System.Action<CostumeModel[]> onGet = (CostumeModel[] models) => {
			if (Callback != null) { Callback(models); };
		};
		Net.HTTP.GetAndParse(ResourcePath + "/inventory", null, onGet);
	}

	public void Change(int avatar_id, Action onSuccess = null, Action onError = null)
	{
		UnityEngine.WWWForm form = new UnityEngine.WWWForm();
		form.AddField("avatar_id", avatar_id);
		
		// Rarity 0 marks a basic costume. Its id is replaced with -1 on this model before the URL
		// is built, and the change stays on the instance.
		if (this.MstCostume.rarity == 0) {
			this.id = -1;
		}
 
		Net.HTTP.Patch(ResourcePath + "/" + this.id + "/change", form,
			(ZaldeTia.HTTP http) => { if (onSuccess != null) onSuccess.Invoke(); },
			null,
			(ZaldeTia.HTTP http) => { if (onError != null) onError.Invoke(); return true; }
		);
	}
	
	/// <summary>
	/// アバター性別に対するアイコンのリソースパス取得
	/// </summary>
	public static string CostumeGenderIconPath(AvatarModel.Gender gender)
	{
		return (gender == AvatarModel.Gender.Male) ? "Icons/Item/CostumeMale" : "Icons/Item/CostumeFemale";
	}
	
	/// <summary>
	/// プリンセスアイコンのリソースパス取得
	/// </summary>
	public static string GetPrincessIconPath()
	{
		return "Icons/Item/CostumePrincess";
	}
	
	/// <summary>
	/// リソースパスから性別を取得
	/// </summary>		
	public static AvatarModel.Gender? GenderExtractionJudgment(string path)
	{
		// Only the last slash-separated segment is tested, case-sensitively: a path ending in
		// mX_10_thumb gives Male. An empty path gives an empty segment and so returns null.
		string[] divPath = path.Split('/');
		string fileName = divPath[ divPath.Length - 1];
		if(fileName.StartsWith("m")){
			return AvatarModel.Gender.Male;
		}else if(fileName.StartsWith("f")){
			return AvatarModel.Gender.Female;
		}else {
			UnityEngine.Debug.Log("gender jugment err");
			return null;
		}
	}
}
