/*
 * Keeps one progress tracker per achievement master record and adds progress to it. Achieve finds
 * the master by category and optional target, creates the tracker on first use, counts up, and
 * asks the master whether the step reached a grade.
 */
using System.Collections.Generic;

public class AchievementTrackerCollection : List<AchievementTrackerModel> {
	public AchievementTrackerCollection() {
	}

	public AchievementTrackerModel FindOrCreate(MstAchievement mstAchievement) {
		AchievementTrackerModel tracker = Find(t => {
			return t.mstAchievementId == mstAchievement.id;
		});
		// A first-time tracker starts at the master's lowest grade number, or at the class minimum
		// when the master has no grades.
		if (tracker == null) {
			tracker = new AchievementTrackerModel();
			tracker.mstAchievementId = mstAchievement.id;
			MstAchievementGrade grade = mstAchievement.MinByGrade();
			if (grade != null) {
				tracker.grade = grade.number;
			} else {
				tracker.grade = AchievementTrackerModel.MinGrage;
			}
			Add(tracker);
		}
		return tracker;
	}

	public bool Achieve(MstAchievement.Category category, int amount = 1, int? targetId = null) {
		MstAchievement mstAchievement = MstAchievement.FindByCategoryAndTargetId(category, targetId);
		if (mstAchievement == null) {
			return false;
		}
		AchievementTrackerModel tracker = FindOrCreate(mstAchievement);
		int prevAmount = tracker.Amount;
		tracker.CountUp(amount);
		return mstAchievement.IsAchievedGradeExist(prevAmount, tracker.Amount);
	}

	public bool ExistsAchieved() {
		return Exists(tracker => tracker.IsAchieved && !tracker.IsAllCollected);
	}
}
