/*
 * One nursery report for a student, with base stats, bonus gains and per-stat rank points. Receive
 * sends a PATCH marking the report received, and Equals compares reports by student id only.
 */
using System;
using UnityEngine;

public class NurseryReportModel : BaseModel
{
	public int nurseryFacilityStudentId;
	public int avatarId;
	public int intelligence;
	public int vitality;
	public int charm;
	public int expPoint;
	public int behavior;
	public int bonusIntelligence;
	public int bonusVitality;
	public int bonusCharm;
	public int bonusExpPoint;
	public int rankPointFromIntelligence;
	public int rankPointFromVitality;
	public int rankPointFromCharm;
	public int praiseCount;
	
	private static readonly string ApiPath = "/api/nursery/reports";
	
	public int RankPoint {
		get {
			// Sum of the three per-stat rank points; for example, 3 + 2 + 5 gives 10.
			return rankPointFromIntelligence + rankPointFromVitality + rankPointFromCharm;
		}
	}
	
	/// <summary>
	/// 受け取る
	/// </summary>
	public void Receive(Action onSuccess = null)
	{
		WWWForm form = new WWWForm();
		// Sent under an array key, but this call only ever carries this report's single id.
		form.AddField("nursery_facility_student_ids[]", nurseryFacilityStudentId);
		Net.HTTP.Patch(ApiPath + "/receive", form, (ZaldeTia.HTTP http) => {
			if(onSuccess!=null) onSuccess();
		});
	}
	
	public virtual bool Equals(NurseryReportModel m)
	{
		// Reports count as equal when their student ids match, whatever their stats.
		return this.nurseryFacilityStudentId == m.nurseryFacilityStudentId;
	}
}
