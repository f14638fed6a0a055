/*
 * Moves a UISlider toward a target by a fixed amount each frame, upward with SetGageUp or downward
 * with SetGageDown. With isCircling, the slider first runs to the end of its range, wraps to the
 * other end, and only then heads for the target.
 */
using UnityEngine;

[RequireComponent(typeof(UISlider))]
public class SliderAnimation : MonoBehaviour
{
	private const float duration = 0.5f;

	private const float DurationFrame = 60f;

	private UISlider slider;

	private float desiredValue;

	private bool updateOnFlag;

	private int factor;

	private bool isCircling;

	private float DesiredValue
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

	public void SetGageUp(float desiredValue, bool isCircling = false)
	{
		LinkSlider();
		updateOnFlag = true;
		factor = 1;
		this.isCircling = isCircling;
		DesiredValue = desiredValue;
	}

	public void SetGageDown(float desiredValue, bool isCircling = false)
	{
		LinkSlider();
		updateOnFlag = true;
		factor = -1;
		this.isCircling = isCircling;
		DesiredValue = desiredValue;
	}

	/// <summary>
	/// Relies on the slider linked in Awake.
	/// </summary>
	public void SetValue(float value)
	{
		slider.value = value;
	}

	private void Awake()
	{
		LinkSlider();
	}

	private void Update()
	{
		if (!updateOnFlag)
		{
			return;
		}
		float num = CalculateValue();
		slider.value += num;
		if (factor > 0)
		{
			if (isCircling)
			{
				// Wraps only once; going up from 0.8 to 0.3 runs 0.8 to 1, jumps to 0, then climbs
				// to 0.3.
				if (slider.value >= 1.0)
				{
					slider.value = 0f;
					isCircling = false;
				}
			}
			else if (slider.value >= DesiredValue)
			{
				slider.value = DesiredValue;
				updateOnFlag = false;
			}
		}
		else if (isCircling)
		{
			if (slider.value <= 0f)
			{
				slider.value = 1f;
				isCircling = false;
			}
		}
		else if (slider.value <= DesiredValue)
		{
			slider.value = DesiredValue;
			updateOnFlag = false;
		}
	}

	private float CalculateValue()
	{
		// The step is 1/60 per frame, so a full sweep from 0 to 1 takes 60 frames whatever the
		// frame rate.
		return factor * (1f / DurationFrame);
	}

	private void LinkSlider()
	{
		if (slider == null)
		{
			slider = GetComponent<UISlider>();
		}
	}
}
