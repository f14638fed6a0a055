/*
 * Fires repeated events while a widget is held: optionally once on press with time 0, then once
 * after duration seconds, then every interval seconds until release or disable. Each firing writes
 * the held time into each delegate's first parameter, runs onPressedEvent, and sends
 * OnLongPressInterval.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("NGUI/Interaction/UILongPress")]
public class UILongPress : MonoBehaviour
{
    public bool            sendEventOnPress = true;

    public float           duration = 0.7f;
    public float           interval = 0.1f;

    public List<EventDelegate> onPressedEvent = new List<EventDelegate>();

	private float startTime;
	private float prevTime;
	private bool firstInterval;

	private bool press;


    void OnPress(bool isDown)
    {
        press = isDown;
        if (press)
        {
            startTime     = Time.time;
            firstInterval = true;
            if (sendEventOnPress)
            {
                PressedEvent(0f);
            }
        }
    }

    void OnDisable()
    {
        press = false;
    }
    
    void Update()
    {
		if(press) 
		{
			float elapsedTime = Time.time - startTime;
			if(elapsedTime > duration)
            {
				if(firstInterval)
				{
					firstInterval = false;
					prevTime      = Time.time;
					PressedEvent(elapsedTime);
				}
				else
				{
					float sinceLast = Time.time - prevTime;
					if(sinceLast > interval)
					{
						// Carries the overshoot over so the rhythm does not drift. For example,
						// with an interval of 0.1 and 0.13 s since the last fire, prevTime is set
						// 0.03 s back, so the next fire comes 0.07 s later.
						prevTime = Time.time - (sinceLast - interval);
                        PressedEvent(elapsedTime);
					}
				}
            }
        }
    }

    void PressedEvent(float pressedTime)
    {
        foreach (var delegater in this.onPressedEvent)
        {
            // Every delegate needs at least one parameter, because index 0 is written without a
            // check.
            var parameter     = delegater.parameters[0];
            parameter.value   = pressedTime;
        }
        EventDelegate.Execute(onPressedEvent);

        base.SendMessage("OnLongPressInterval", pressedTime, SendMessageOptions.DontRequireReceiver);
    }
}
