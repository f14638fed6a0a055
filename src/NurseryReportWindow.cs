/*
 * Fills in the nursery result window for one avatar: name, age, sex, a spawned avatar figure, the
 * signed stat changes, the bonus rows and the rank-point rows. It also adds the stat gains and
 * bonuses straight into the avatar's ability values, then chooses the stamp, attitude text,
 * animation and timeout notice from the praise count and behavior code. Arrays set in the
 * Inspector are indexed by the private enums, so their order has to match those enums.
 */
using UnityEngine;

public class NurseryReportWindow : WindowUI
{
	#region Constant

	/// <summary>
	/// Render depth handed to AcquireNGUIAvatar for the spawned avatar.
	/// </summary>
	private const int avatarDepth = 310;	///< アバターの表示深度
	
	#endregion
		
	#region Private method
	
	/// <summary>
	/// 性別を設定
	/// </summary>
	/// <param name="gender"></param>
	private void SetSex(AvatarModel.Gender gender)
	{
		// Any gender other than Male shows the female sprite.
		bool male = (gender == AvatarModel.Gender.Male);
		
		this.maleSprite.transform.gameObject.SetActive(male);
		this.femaleSprite.transform.gameObject.SetActive(!male);
	}
	#endregion

	
	#region Public method
	
	/// <summary>
	/// 初期化
	/// </summary>
	public void Initialize(NurseryReportModel model, AvatarModel avatarModel)
	{
		AvatarModel model2 = avatarModel;
				
		this.avatorNameLabel.text = model2.name;
		this.avatorAgeLabel.text = model2.AgeToString() + this.ageUnitStr;
		this.SetSex(model2.gender);
		// Spawns the avatar under avatorPos and resets it to that anchor's origin just below.
		NGUIAvatarControl avatar = SingletonBehaviour<AvatarManager>.Instance.AcquireNGUIAvatar(model2, this.avatorPos, NurseryReportWindow.avatarDepth);
		avatar.transform.localPosition = Vector3.zero;
		
		// The "+0;-0" format puts an explicit sign on the value: 5 gives "+5", -3 gives "-3" and 0
		// uses the first section and gives "+0".
		this.expLabel.text = model.expPoint.ToString("+0;-0");
		this.vitalityLabel.text= model.vitality.ToString("+0;-0");
		this.intelligencetLabel.text= model.intelligence.ToString("+0;-0");
		this.charmLabel.text= model.charm.ToString("+0;-0");

		//ボーナス
		for(int i = 0; i < this.bonusObjectArray.Length; i++)
		{
			// Row i corresponds to Performance value i (0 Exp, 1 Vitality, 2 Intelligence, 3
			// Charm); any extra rows only log and keep their current state.
			switch(i)
			{
				//経験値
				case (int)Performance.Exp:
					// A row is shown only for a positive bonus; zero or negative bonuses hide the
					// row and leave its label text unchanged.
					bool expActiveFlag = model.bonusExpPoint > 0;
					this.bonusObjectArray[i].SetActive(expActiveFlag);
					if(expActiveFlag == true)
					{
						this.valueLabelArray[i].text = model.bonusExpPoint.ToString("+0;-0");
					}
					break;
				//頑張り度
				case (int)Performance.Vitality:
					bool vitalityActiveFlag = model.bonusVitality > 0;
					this.bonusObjectArray[i].SetActive(vitalityActiveFlag);
					if(vitalityActiveFlag == true)
					{
						this.valueLabelArray[i].text = model.bonusVitality.ToString("+0;-0");
					}
					break;
				case (int)Performance.Intelligence:
					bool intelligenceActiveFlag = model.bonusIntelligence > 0;
					this.bonusObjectArray[i].SetActive(intelligenceActiveFlag);
					if(intelligenceActiveFlag == true)
					{
						this.valueLabelArray[i].text = model.bonusIntelligence.ToString("+0;-0");
					}
					break;
				case (int)Performance.Charm:
					bool charmActiveFlag = model.bonusCharm > 0;
					this.bonusObjectArray[i].SetActive(charmActiveFlag);
					if(charmActiveFlag == true)
					{
						this.valueLabelArray[i].text = model.bonusCharm.ToString("+0;-0");
					}
					break;
				default:
					Debug.Log("TutorReportWindow#Initialize : bonus error");
					break;
			}
		}
		
		//剣豪ランク上昇値
		for(int i = 0; i < this.rankBonusObjectArray.Length; i++)
		{
			// Rows follow AbilityItem order (0 Vitality, 1 Intelligence, 2 Charm), and each row is
			// shown only when its rank point is positive.
			switch(i)
			{
				//頑張り度
				case (int)AbilityItem.Vitality:
					bool vitalityActiveFlag = model.rankPointFromVitality > 0;
					this.rankBonusObjectArray[i].SetActive(vitalityActiveFlag);
					if(vitalityActiveFlag == true)
					{
						this.rankBonusValueLabelArray[i].text = model.rankPointFromVitality.ToString("+0;-0");
					}
					break;
				case (int)AbilityItem.Intelligence:
					bool intelligenceActiveFlag = model.rankPointFromIntelligence > 0;
					this.rankBonusObjectArray[i].SetActive(intelligenceActiveFlag);
					if(intelligenceActiveFlag == true)
					{
						this.rankBonusValueLabelArray[i].text = model.rankPointFromIntelligence.ToString("+0;-0");
					}
					break;
				case (int)AbilityItem.Charm:
					bool charmActiveFlag = model.rankPointFromCharm > 0;
					this.rankBonusObjectArray[i].SetActive(charmActiveFlag);
					if(charmActiveFlag == true)
					{
						this.rankBonusValueLabelArray[i].text = model.rankPointFromCharm.ToString("+0;-0");
					}
					break;
				default:
					Debug.Log("TutorReportWindow#Initialize : rankBonus error");
					break;
			}
		}

		//能力値のみここで立て替えて反映
		avatarModel.ability.vitality += model.vitality + model.bonusVitality;
		// This changes the avatarModel passed in, so calling Initialize twice with the same model
		// adds the gains twice; experience is not added here.
		avatarModel.ability.intelligence += model.intelligence + model.bonusIntelligence;
		avatarModel.ability.charm += model.charm + model.bonusCharm;
		
		//アバターは常にスタンプ機能を持つ為、スタンプは許容でも必ず表示
		this.stampSprite.transform.gameObject.SetActive(true);
		
		// With no praise the absent result wins whatever the behavior code says, and the method
		// returns before the end log.
		if(model.praiseCount <= 0)
		{
			//致命傷
			this.behaviorLabel.text = this.attitudeStrArray[(int)Behavior.None];
			// stampSpriteNameArray and attitudeStrArray need at least four entries in Behavior
			// order, because None is index 3.
			this.stampSprite.spriteName = this.stampSpriteNameArray[(int)Behavior.None];
			avatar.AnimationChange(AnimationStatus.Idle);
			this.timeoutLabel.gameObject.SetActive(true);
			return;
		}

		// Codes 0 to 2 map to Great, Tolerably and Bad; any other code falls through to the absent
		// result with the timeout notice.
		switch(model.behavior)
		{
			//出来る子
			case 0:
				this.behaviorLabel.text = this.attitudeStrArray[(int)Behavior.Great];
				this.stampSprite.spriteName = this.stampSpriteNameArray[(int)Behavior.Great];
				// Great and Tolerably both play the Happy animation, while Bad and None stay Idle.
				avatar.AnimationChange(AnimationStatus.Happy);
				this.timeoutLabel.gameObject.SetActive(false);
				break;
			//普通の子
			case 1:
				this.behaviorLabel.text = this.attitudeStrArray[(int)Behavior.Tolerably];
				this.stampSprite.spriteName = this.stampSpriteNameArray[(int)Behavior.Tolerably];
				avatar.AnimationChange(AnimationStatus.Happy);
				this.timeoutLabel.gameObject.SetActive(false);
				break;
			//微妙な子
			case 2:
				this.behaviorLabel.text = this.attitudeStrArray[(int)Behavior.Bad];
				this.stampSprite.spriteName = this.stampSpriteNameArray[(int)Behavior.Bad];
				avatar.AnimationChange(AnimationStatus.Idle);
				this.timeoutLabel.gameObject.SetActive(false);
				break;
			//致命傷
			default:
				this.behaviorLabel.text = this.attitudeStrArray[(int)Behavior.None];
				this.stampSprite.spriteName = this.stampSpriteNameArray[(int)Behavior.None];
				avatar.AnimationChange(AnimationStatus.Idle);
				this.timeoutLabel.gameObject.SetActive(true);
				break;
		}
		
		Debug.Log("NurseryReportWindow#Initialize : end");
	}
	
	#endregion
	
	#region Enum

	/// <summary>
	/// 剣豪ランク上昇用enum補助
	/// </summary>
	private enum AbilityItem
	{
		Vitality,		//頑張り度
		Intelligence,	//賢さ
		Charm,			//魅力度
	}

	/// <summary>
	/// 保育所実績
	/// </summary>
	private enum Performance
	{
		Exp,			//獲得経験値ポイント
		Vitality,		//頑張り度
		Intelligence,	//賢さ
		Charm,			//魅力度
	}

	/// <summary>
	/// 保育所態度
	/// </summary>
	private enum Behavior
	{
		Great,		//頑張った
		Tolerably,	//まぁまぁ
		Bad,		//駄目だった
		None,		//いなかった
	}
	#endregion


	#region SerializeField

	/// <summary>
	/// スタンプ画像配列
	/// </summary>
	[SerializeField]
	private string[] stampSpriteNameArray;

	/// <summary>
	/// 態度配列(文言リソースID)：保育所
	/// </summary>
	[SerializeField]
	private string[] attitudeStrArray;
	
	/// <summary>
	/// 年齢単位(日本語)
	/// </summary>
	[SerializeField]
	private string ageUnitStr;
	
	/// <summary>
	/// スタンプ画像
	/// </summary>
	[SerializeField]
	private UISprite stampSprite;
	
	/// <summary>
	/// アバターPos
	/// </summary>
	[SerializeField]
	private GameObject avatorPos;
	
	/// <summary>
	/// アバター名
	/// </summary>
	[SerializeField]
	private UILabel avatorNameLabel;
	
	/// <summary>
	/// アバター年齢
	/// </summary>
	[SerializeField]
	private UILabel avatorAgeLabel;
	
	/// <summary>
	/// 男
	/// </summary>
	[SerializeField]
	private UISprite maleSprite;

	/// <summary>
	/// 女
	/// </summary>
	[SerializeField]
	private UISprite femaleSprite;
	
	/// <summary>
	/// 経験値
	/// </summary>
	[SerializeField]
	private UILabel expLabel;

	/// <summary>
	/// 頑張り度
	/// </summary>
	[SerializeField]
	private UILabel vitalityLabel;

	/// <summary>
	/// 賢さ度
	/// </summary>
	[SerializeField]
	private UILabel intelligencetLabel;

	/// <summary>
	/// 魅力度
	/// </summary>
	[SerializeField]
	private UILabel charmLabel;

	/// <summary>
	/// 態度
	/// </summary>
	[SerializeField]
	private UILabel behaviorLabel;
	
	/// <summary>
	/// ボーナス項目
	/// </summary>
	[SerializeField]
	private GameObject[] bonusObjectArray;
		
	/// <summary>
	/// ボーナス項目配列
	/// </summary>
	[SerializeField]
	private UILabel[] valueLabelArray;

	/// <summary>
	/// 剣豪ランクアップ項目
	/// </summary>
	[SerializeField]
	private GameObject[] rankBonusObjectArray;
	
	/// <summary>
	/// 剣豪ランクアップ配列
	/// </summary>
	[SerializeField]
	private UILabel[] rankBonusValueLabelArray;
	
	/// <summary>
	/// 放置を知らせる警告
	/// </summary>
	[SerializeField]
	private UILabel timeoutLabel;
	#endregion
}
