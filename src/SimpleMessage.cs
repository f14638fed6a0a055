/*
 * Timed message that starts its color fades after four seconds, or at once through BeginAnime.
 * When the animation ends it closes and calls onFinish.
 */
using UnityEngine;
using System;

public class SimpleMessage : BaseUI
{
	[SerializeField]
	UILabel label;
	
	[SerializeField]
	TweenPosition tweenPos;
	
	[SerializeField]
	TweenColor labelTween;
	
	[SerializeField]
	TweenColor bgTween;
	
	const float waitSeconds = 4f;
	float       countDown   = waitSeconds;
	
	bool finish = false;
	public bool IsFinish { get { return this.finish; } }
	
	public Action onFinish;
	
	public void Initialize(string message)
	{
		this.label.text       = message;
		
		this.tweenPos.enabled = true;

		this.finish = false;
	}
	
	void Update()
	{
		if(countDown <= 0f) return;
		
		countDown -= Time.deltaTime;
		if(countDown <= 0f)
		{
			BeginAnime();
		}
	}
	
	public void BeginAnime()
	{
		this.labelTween.enabled = true;
		this.bgTween.enabled    = true;
		// Zeroing the countdown stops Update from starting the fades again.
		countDown = 0f;
	}
	
	public void OnFinishAnime()
	{
		finish = true;
		
		// Closes before notifying, and IsFinish is already true when onFinish runs.
		Close();
		if(onFinish != null) onFinish();
	}
}
