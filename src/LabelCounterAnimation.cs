/*
 * Counts a UILabel's number from its current text toward a target value, one step per frame.
 * StartCounterAnimation parses the label text, so the text must be an integer. Each step is a
 * tenth of the remaining gap, and at least 1.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LabelCounterAnimation : MonoBehaviour
{
	private UILabel label;

	private bool updateOnFlag;

	private int desiredValue;

	private int labelTextValue;

	private int TextValue
	{
		get
		{
			return labelTextValue;
		}
		set
		{
			labelTextValue = value;
			label.text = labelTextValue.ToString();
		}
	}

	private int DesiredValue
	{
		get
		{
			return desiredValue;
		}
		set
		{
			desiredValue = value;
		}
	}

	public void StartCounterAnimation(int desiredValue)
	{
		LinkLabel();
		labelTextValue = int.Parse(label.text);
		updateOnFlag = true;
		DesiredValue = desiredValue;
	}

	private void Awake()
	{
		LinkLabel();
	}

	private void Update()
	{
		if (updateOnFlag)
		{
			int num = CalculateValue();
			TextValue += num;
			if (num > 0)
			{
				if (TextValue >= DesiredValue)
				{
					EndCounter();
				}
			}
			else if (TextValue <= DesiredValue)
			{
				EndCounter();
			}
		}
	}

	private int CalculateValue()
	{
		// Integer division gives a step that shrinks as the gap closes; from 0 to 100 the steps
		// are +10, then +9 (90/10), then +8, and so on, down to steps of 1 once the gap is below
		// 10.
		int num = (DesiredValue - TextValue) / 10;
		if (num == 0)
		{
			num = ((DesiredValue > TextValue) ? 1 : (-1));
		}
		return num;
	}

	private bool LinkLabel()
	{
		if (label != null)
		{
			return true;
		}
		label = GetComponent<UILabel>();
		if (label == null)
		{
			Debug.LogWarning("LabelCounterAnimation not Found UILabel!");
			// The component removes itself when there is no label to drive.
			UnityEngine.Object.Destroy(this);
			return false;
		}
		return true;
	}

	private void EndCounter()
	{
		updateOnFlag = false;
		// Snaps to the exact target in case the last step went past it.
		TextValue = DesiredValue;
	}
}
