/*
 * Defines achievements and their grade tiers, with lookups over Mst.Instance.mstAchievement and a
 * check for whether a count change crosses a grade threshold.
 */
using System;

public class MstAchievement {
    public enum Category {
        SendProposal,
        ReceiveProposal,
        ArrangeMarriage,
        PraiseChild,
        InheritFamily,
        AdoptAvatar,
        RemoveWeed,
        CompleteKingOrder,
        CompleteOrder,
        CollectRecipe,
        VisitNeighbor,
        KioskRevenue,
        TapLand,
        ExpandFacility,
        AttendSchool,
        PlayRoulette,
        PurchaseFriendCart,
        NeighborTreeChopDown,
        CompletePrincessOrder,
        TotalLoginDay,
    }


    public int id;
    public string title;
    public string description;
    public Category category;
    public int? targetMstId;
    public MstAchievementGrade[] grades;
    public int displayOrder;

    public static MstAchievement FindByID(int id) {
        return Array.Find(Mst.Instance.mstAchievement, achievement => achievement.id == id);
    }

    public static MstAchievement FindByCategoryAndTargetId(Category category, int? tagetMstId = null)
    {
        // The nullable ids compare with lifted equality, so the default null target matches only
        // achievements whose targetMstId is null.
        return Array.Find(Mst.Instance.mstAchievement, achievement => achievement.category == category && achievement.targetMstId == tagetMstId);
    }

    public MstAchievementGrade FindByGrade(int grade) {
        // Matches on the grade number, not on the grade id.
        return Array.Find(this.grades, mag => (mag.number == grade));
    }

    public bool IsAchievedGradeExist(int beforeAmount, int afterAmount) {
        // A grade is crossed when its threshold lies in (before, after], e.g. required 10: 9→10
        // gives true, 10→15 gives false.
        return Array.Exists(grades, mag => (beforeAmount < mag.requiredAmount) && (mag.requiredAmount <= afterAmount));
    }

    /// <summary>
    /// Returns the grade with the lowest number, or null when grades is empty.
    /// </summary>
    public MstAchievementGrade MinByGrade() {
        MstAchievementGrade min = null;
        foreach (MstAchievementGrade grade in this.grades) {
            if (min == null || min.number > grade.number) {
                min = grade;
            }
        }
        return min;
    }
}
