/*
 * Tracks one achievement's progress: amount counts toward the required amount of the current
 * grade, which is read from master data looked up by mstAchievementId and then cached. Grades run
 * from 1 to 5, and a grade above 5 means every grade has been claimed. Grade values outside that
 * range are clamped whenever master grade data is read. ReceiveReward advances grade locally and
 * then posts the claim to the server.
 */
using System;
using UniRx;
using UnityEngine;

using ZaldeTia;


public class AchievementTrackerModel : BaseModel
{
    public static readonly int MinGrage = 1;
    public static readonly int MaxGrage = 5;

    // ----------------------------------------
    // HTTP Parameters

    public int mstAchievementId;
    public int grade;
    public int amount;

    public int Amount { get { return amount; } }
    // ----------------------------------------

    MstAchievement mstAchievement;

    public string TitleText
    {
        get { return MstAchievement.title; }
    }

    public string DescriptionText
    {
        get
        {
            return string.Format(MstAchievement.description, CurrentMstGrade.requiredAmount);
        }
    }

    /// <summary>
    /// Example: claiming grade 5 makes grade 6, so this becomes true while CurrentMstGrade still
    /// clamps to grade 5.
    /// </summary>
    public bool IsAllCollected
    {
        get { return (grade > MaxGrage); }
    }
    
    public bool IsAchieved
    {
        get { return CheckAchievedByGrade(grade); }
    }
    
    public MstAchievementGrade CurrentMstGrade
    {
        get
        {
            // Example: grade 0 reads grade 1 data and grade 6 reads grade 5 data, so
            // DescriptionText always has a required amount to format.
            int targetGrade = Mathf.Clamp(grade, MinGrage, MaxGrage);
            return MstAchievement.FindByGrade(targetGrade);
        }
    }

    public MstAchievement MstAchievement
    {
        get
        {
            if (mstAchievement == null)
            {
                // global:: is needed because inside this class the name MstAchievement means this
                // property, not the master data type. The lookup runs only while the cache is
                // null, so later changes to mstAchievementId are not picked up.
                mstAchievement = global::MstAchievement.FindByID(mstAchievementId);
            }
            return mstAchievement;
        }
    }

    public void CountUp(int amount = 1)
    {
        this.amount += amount;
    }

    public bool CheckAchievedByGrade(int grade)
    {
        int targetGrade = Mathf.Clamp(grade, MinGrage, MaxGrage);
        return (amount >= MstAchievement.FindByGrade(targetGrade).requiredAmount);
    }

    public void ReceiveReward(Action onSuccess, Action onError = null)
    {
        // grade is advanced before the request is sent, so IsAchieved and CurrentMstGrade use the
        // next grade from this point on.
        ++grade;

        WWWForm form = new WWWForm();
        form.AddField("mst_achievement_id", mstAchievementId);

        Net.HTTP.Post(ResourcePath + "/receive", form,
                      (http) =>
                      {
                          onSuccess();
                      },
                      null,
                      (http) =>
                      {
                          if (onError != null) onError();
                          return true;
                      }
            );
    }

    static readonly string ResourcePath = "/api/achievement_rewards";
}
