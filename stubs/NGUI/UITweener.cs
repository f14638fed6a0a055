// Stand-in for NGUI's UITweener: the base of the tweens. While enabled, each Update moves its factor
// from 0 to 1 over `duration` seconds of game time (after `delay`) and samples the value for it; a tween
// played once stops at the end value when the duration has passed, switches itself off and runs
// onFinished.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Style
	{
		Once,
		Loop,
		PingPong,
	}

	// The tween whose onFinished list is being run.
	public static UITweener current;

	public Style style = Style.Once;
	public float delay = 0f;
	public float duration = 1f;
	public bool ignoreTimeScale = true;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	bool mStarted = false;
	float mStartTime = 0f;
	float mFactor = 0f;
	float mDirection = 1f;

	void Update()
	{
		float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		float time = ignoreTimeScale ? Time.unscaledTime : Time.time;

		if (!mStarted)
		{
			mStarted = true;
			mStartTime = time + delay;
		}
		if (time < mStartTime) return;

		mFactor += (duration > 0f ? delta / duration : 1f) * mDirection;

		if (style == Style.Loop)
		{
			if (mFactor > 1f) mFactor -= Mathf.Floor(mFactor);
		}
		else if (style == Style.PingPong)
		{
			if (mFactor > 1f)
			{
				mFactor = 1f - (mFactor - Mathf.Floor(mFactor));
				mDirection = -mDirection;
			}
			else if (mFactor < 0f)
			{
				mFactor = -mFactor;
				mFactor -= Mathf.Floor(mFactor);
				mDirection = -mDirection;
			}
		}

		if (style == Style.Once && (duration <= 0f || mFactor >= 1f || mFactor <= 0f && mDirection < 0f))
		{
			mFactor = Mathf.Clamp01(mFactor);
			Sample(mFactor, true);
			enabled = false;
			Finished();
		}
		else
		{
			Sample(mFactor, false);
		}
	}

	void OnDisable()
	{
		mStarted = false;
	}

	void Finished()
	{
		if (current != null) return;
		current = this;
		try
		{
			EventDelegate.Execute(onFinished);
		}
		finally
		{
			current = null;
		}
	}

	// Makes the delegate the only one run when the tween finishes.
	public void SetOnFinished(EventDelegate del)
	{
		EventDelegate.Set(onFinished, del);
	}

	// Puts the value at the given factor (0 the start value, 1 the end value).
	public void Sample(float factor, bool isFinished)
	{
		OnUpdate(Mathf.Clamp01(factor), isFinished);
	}

	protected abstract void OnUpdate(float factor, bool isFinished);

	// The tween of type T on the object (added if it has none), set to play once from the start.
	public static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		comp.mStarted = false;
		comp.mFactor = 0f;
		comp.mDirection = 1f;
		comp.duration = duration;
		comp.style = Style.Once;
		comp.enabled = true;
		return comp;
	}
}
