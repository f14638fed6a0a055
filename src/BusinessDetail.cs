/*
 * Rebuilds the detail panel for one business request: its name, description and star rating, then
 * one condition row per condition. A condition that shares a requirement with an existing row but
 * has the opposite IsUpper is merged into that row. The row is then re-initialized as a range,
 * with the upper condition as max and the other as min.
 */
using System.Collections.Generic;
using UnityEngine;

public class BusinessDetail : MonoBehaviour
{
	[SerializeField]
	private Prefab conditionContentPrefab;

	[SerializeField]
	private UIGrid grid;

	[SerializeField]
	private UILabel businessNameLabel;

	[SerializeField]
	private UILabel descriptionLabel;

	[SerializeField]
	private LevelStars businessStars;

	/// <summary>
	/// Rows created in the current Initialize call, searched to find a partner for merging.
	/// </summary>
	private List<BusinessConditionContent> contents = new List<BusinessConditionContent>();

	public void Initialize(BusinessRequestModel model)
	{
		businessNameLabel.text = model.EvtBusinessRequest.name;
		descriptionLabel.text = model.EvtBusinessRequest.description;
		businessStars.SetSprites(model.star);
		Util.DeleteAllChildren(grid.transform);
		contents.Clear();
		int num = 0;
		foreach (EvtBusiness.EvtBusinessRequest.Condition condition in model.Conditions)
		{
			// Matches a row with the same requirement and the opposite bound direction; a second
			// condition with the same direction gets its own row.
			BusinessConditionContent businessConditionContent = contents.Find(delegate(BusinessConditionContent c)
			{
				EvtBusiness.EvtBusinessRequest.Condition condition2 = c.Condition;
				return condition2.requirement == condition.requirement && c.Condition.IsUpper != condition.IsUpper;
			});
			if (businessConditionContent != null)
			{
				EvtBusiness.EvtBusinessRequest.Condition condition2 = businessConditionContent.Condition;
				if (condition2.IsUpper != condition.IsUpper)
				{
					EvtBusiness.EvtBusinessRequest.Condition condition3 = businessConditionContent.Condition;
					if (condition3.IsUpper)
					{
						// The existing row holds the upper bound, so the new condition becomes the
						// range's min.
						businessConditionContent.Initialize(businessConditionContent.Condition, condition);
						num++;
						continue;
					}
				}
				if (businessConditionContent.Condition.IsUpper != condition.IsUpper && condition.IsUpper)
				{
					// The new condition is the upper bound, so the row is rebuilt with it as max,
					// and the row's stored condition becomes the new one.
					businessConditionContent.Initialize(condition, businessConditionContent.Condition);
				}
				// The counter also advances for merged conditions, so object names can skip
				// numbers, e.g. ConditionsItem000 then ConditionsItem002.
				num++;
				continue;
			}
			GameObject gameObject = Util.InstantiateTo(grid.gameObject, conditionContentPrefab);
			gameObject.name = $"ConditionsItem{num:000}";
			BusinessConditionContent component = gameObject.GetComponent<BusinessConditionContent>();
			component.Initialize(condition);
			contents.Add(component);
			num++;
		}
		grid.Reposition();
	}
}
