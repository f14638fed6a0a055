/*
 * Holds the condition search: ChurchAgeRange is an inclusive age pair, ChurchSearchParameter
 * stores all conditions and formats them as label text, and ChurchSearchView edits a private copy
 * of them. Each condition button pushes a selection child view whose callback writes one field
 * back and refreshes its label. OnSearchButton first notifies the caller through onStartSearch,
 * then runs the search and hands results to onEndSearch before closing.
 */
using System;
using UnityEngine;

/// <summary>
/// 年齢範囲。
/// min, maxは含む
/// </summary>
public struct ChurchAgeRange
{
    public int min;
    public int max;

    public ChurchAgeRange(int minimum, int maximum)
    {
        min = minimum;
        max = maximum;
    }
}

public class ChurchSearchParameter
{
    /// <summary>
    /// The only age pairs that format as text; AgeRangeText returns "-----" for any pair not listed
    /// here, including the default 0 to 0.
    /// </summary>
    public static ChurchAgeRange[] ageRangeTable = new ChurchAgeRange[]
    {
        new ChurchAgeRange(18, 19),
        new ChurchAgeRange(20, 24),
        new ChurchAgeRange(25, 29),
        new ChurchAgeRange(30, 34),
        new ChurchAgeRange(35, 39),
        new ChurchAgeRange(40, 45),
    };

    public AvatarModel.Gender gender;
    public int ageMin;
    public int ageMax;
    public RankCategory rankCategory;
    public Skill.Type skill1Type;
    public int skill1Level;
    public Skill.Type skill2Type;
    public int skill2Level;
    public Skill.Type skill3Type;
    public int skill3Level;
    public bool marriageActivity;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public ChurchSearchParameter()
    {
        // Other fields keep their defaults: ages 0, levels 0 and the enums' zero values.
        marriageActivity = false;
    }

    /// <summary>
    /// Copy
    /// </summary>
    /// <param name="param"></param>
    public ChurchSearchParameter(ChurchSearchParameter param)
    {
        // Field-by-field copy, so changing the copy never reaches the source object.
        gender = param.gender;
        ageMin = param.ageMin;
        ageMax = param.ageMax;
        rankCategory = param.rankCategory;
        skill1Type = param.skill1Type;
        skill1Level = param.skill1Level;
        skill2Type = param.skill2Type;
        skill2Level = param.skill2Level;
        skill3Type = param.skill3Type;
        skill3Level = param.skill3Level;
        marriageActivity = param.marriageActivity;
    }

    public string AgeText
    {
        get
        {
            return AgeRangeText(ageMin, ageMax);
        }
    }

    public string RankCategoryText
    {
        get
        {
            return MstRank.GetCategoryName(rankCategory);
        }
    }

    public string Skill1Text
    {
        get
        {
            return SkillText(skill1Type, skill1Level);
        }
    }

    public string Skill2Text
    {
        get
        {
            return SkillText(skill2Type, skill2Level);
        }
    }

    public string Skill3Text
    {
        get
        {
            return SkillText(skill3Type, skill3Level);
        }
    }

    /// <summary>
    /// Exact match only: (20, 24) gives "20〜24", while (20, 30) matches no entry and gives "-----".
    /// </summary>
    public static string AgeRangeText(int min, int max)
    {
        foreach(var range in ageRangeTable)
        {
            if(range.min == min && range.max == max)
            {
                return min + "〜" + max;
            }
        }

        return "-----";
    }

    /// <summary>
    /// Appends one star per level after a line break: level 3 gives the skill name, a newline and
    /// "☆☆☆". A level of 0 or below replaces the whole text with "-----", whatever the type.
    /// </summary>
    public static string SkillText(Skill.Type type, int level)
    {
        string skillTypeText = Skill.GetName(type);
        skillTypeText += "\n";
        if (level > 0)
        {
            for (int i = 0; i < level; i++)
            {
                skillTypeText += "☆";
            }
        }
        else
        {
            skillTypeText = "-----";
        }
        return skillTypeText;
    }
}

/// <summary>
/// 検索条件、主に。
/// </summary>
public class ChurchSearchView : BaseUI
{
    [SerializeField]
    private UILabel ageLabel = null;

    [SerializeField]
    private UILabel rankLabel = null;

    [SerializeField]
    private UILabel skill1Label = null;

    [SerializeField]
    private UILabel skill2Label = null;

    [SerializeField]
    private UILabel skill3Label = null;

    [SerializeField]
    private GameObject marriageActivityCheckIcon = null;

    /// <summary>
    /// Private copy made in Initialize; the selection callbacks and the marriage checkbox write
    /// into it.
    /// </summary>
    private ChurchSearchParameter searchParameter;

    /// <summary>
    /// Called with this view's parameter object just before the search request; ChurchListView
    /// copies it there.
    /// </summary>
    public Action<ChurchSearchParameter> onStartSearch;
    public Action<AvatarModel[]> onEndSearch;

    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="parameter">検索条件</param>
    public void Initialize(ChurchSearchParameter parameter)
    {
        //copyして保持する=should not keep a reference to the argument.
        searchParameter = new ChurchSearchParameter(parameter);
        // Applied through the setters so every label is refreshed from the copied values; the
        // checkbox is set directly.
        SetAge(searchParameter.ageMin, searchParameter.ageMax);
        SetRank(searchParameter.rankCategory);
        SetSkill1(searchParameter.skill1Type, searchParameter.skill1Level);
        SetSkill2(searchParameter.skill2Type, searchParameter.skill2Level);
        SetSkill3(searchParameter.skill3Type, searchParameter.skill3Level);
        marriageActivityCheckIcon.SetActive(searchParameter.marriageActivity);
    }

    public void OnAgeButton()
    {
        // The age child lists every entry of the shared age table, and its choice comes back
        // through SetAge.
        ChurchSelectAgeView ageView = OpenSelectUI<ChurchSelectAgeView>("ChurchSelectAgeView", "年齢");
        ageView.Initialize(ChurchSearchParameter.ageRangeTable);
        ageView.set = SetAge;
    }

    public void OnRankButton()
    {
        var rankView = OpenSelectUI<ChurchSelectRankView>("ChurchSelectRankView", "家柄");
        rankView.Initialize();
        rankView.set = SetRank;
    }

    public void OnSkill1Button()
    {
        var skillView = OpenSelectUI<ChurchSelectSkillView>("ChurchSelectSkillView", "スキル１");
        skillView.Initialize();
        skillView.set = SetSkill1;
    }

    public void OnSkill2Button()
    {
        var skillView = OpenSelectUI<ChurchSelectSkillView>("ChurchSelectSkillView", "スキル２");
        skillView.Initialize();
        skillView.set = SetSkill2;
    }

    public void OnSkill3Button()
    {
        var skillView = OpenSelectUI<ChurchSelectSkillView>("ChurchSelectSkillView", "スキル３");
        skillView.Initialize();
        skillView.set = SetSkill3;
    }

    public void OnMarriageActivityButton()
    {
        marriageActivityCheckIcon.SetActive(!marriageActivityCheckIcon.activeSelf);
        // The stored flag mirrors the icon after each toggle.
        searchParameter.marriageActivity = marriageActivityCheckIcon.activeSelf;
    }

    /// <summary>
    /// 検索開始
    /// </summary>
    public void OnSearchButton()
    {
        // Notification comes first so the listing can clear and lock before the request. Gender is
        // not editable in this view and is sent as received in Initialize.
        if (onStartSearch != null)
        {
            onStartSearch(searchParameter);
        }

        AvatarModel.Search(
            searchParameter.ageMin,
            searchParameter.ageMax,
            searchParameter.gender,
            searchParameter.rankCategory,
            searchParameter.skill1Type,
            searchParameter.skill1Level,
            searchParameter.skill2Type,
            searchParameter.skill2Level,
            searchParameter.skill3Type,
            searchParameter.skill3Level,
            marriageActivityCheckIcon.activeSelf,
            OnSuccess
        );
    }

    /// <summary>
    /// The window is closed whether or not the results could be forwarded.
    /// </summary>
    private void OnSuccess(AvatarModel[] models)
    {
        if (!AlreadyDestroyed() && onEndSearch != null)
        {
            onEndSearch(models);
        }

        navigation.BaseUI.Close();
    }

    private void SetAge(int min, int max)
    {
        searchParameter.ageMin = min;
        searchParameter.ageMax = max;
        ageLabel.text = searchParameter.AgeText;
    }

    private void SetRank(RankCategory category)
    {
        searchParameter.rankCategory = category;
        rankLabel.text = searchParameter.RankCategoryText;
    }

    private void SetSkill1(Skill.Type type, int level)
    {
        searchParameter.skill1Type = type;
        searchParameter.skill1Level = level;
        skill1Label.text = searchParameter.Skill1Text;
    }

    private void SetSkill2(Skill.Type type, int level)
    {
        searchParameter.skill2Type = type;
        searchParameter.skill2Level = level;
        skill2Label.text = searchParameter.Skill2Text;
    }

    private void SetSkill3(Skill.Type type, int level)
    {
        searchParameter.skill3Type = type;
        searchParameter.skill3Level = level;
        skill3Label.text = searchParameter.Skill3Text;
    }

    /// <summary>
    /// 検索設定系の画面を開く
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="windowName"></param>
    /// <param name="title"></param>
    /// <returns></returns>
    private T OpenSelectUI<T>(string windowName, string title) where T : ChurchSelectUI
    {
        // Creates the child, sets its title, attaches it under navigation's base UI and pushes it;
        // the caller then initialises it and sets its callback.
        T churchSelectUI = SingletonBehaviour<UIManager>.Instance.GenerateUI<T>(windowName);
        churchSelectUI.titleLabel.text = title;
        navigation.BaseUI.AddChild(churchSelectUI);
        navigation.PushUI(churchSelectUI);
        return churchSelectUI;
    }
}
