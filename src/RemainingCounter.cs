using System;
using UnityEngine;

/// <summary>
/// 残り時間カウンター基底クラス
/// </summary>
public class RemainingCounter
{
	protected enum State
	{
		Counting,
		Completed,
	}
    protected float totalSeconds = 0f;
	protected State state;
	public Action OnProgress;
	public Action OnCompleted;
	/// <summary>
	/// Null until Initialize runs; RemainSeconds, and everything that reads it, throws before then.
	/// </summary>
	protected GameTime? endTime;

	public int TotalSeconds
	{
		get { return (int)totalSeconds; }
	}

    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="endTime"></param>
    /// <param name="totalSeconds"></param>
    public void Initialize(GameTime endTime, float totalSeconds)
	{
        this.endTime = endTime;
		this.totalSeconds = totalSeconds;
		this.state = State.Counting;
	}

    /// <summary>
    /// Example: a start of 10:00:00 and an end of 10:05:00 give totalSeconds 300.
    /// </summary>
    public void Initialize(GameTime startTime, GameTime endTime)
    {
        var totalTimeSpan = endTime - startTime;
        totalSeconds = (float)(totalTimeSpan.TotalSeconds);

        Initialize(endTime, totalSeconds);
    }

    /// <summary>
    /// 完了チェック
    /// </summary>
    public void CheckComplete()
	{
        if (state == State.Completed)
            return;
        
		// Completes once the end time is reached or passed; the early return means this check
		// fires OnCompleted at most once.
		if (RemainSeconds <= 0)
		{
			state = State.Completed;
			if (OnCompleted != null) OnCompleted();
            return;
		}
        if ( OnProgress != null ) OnProgress();
	}

    /// <summary>
    /// 経過率を取得
    /// </summary>
    /// <returns></returns>
    public float ProgressRate()
    {
        // A zero total would divide by zero, so no progress is reported.
        if (totalSeconds == 0)
            return 0f;
        // Example: 300 total and 75 left give 0.75. The result goes above 1 once the end time has
        // passed.
        return 1f - ((float)RemainSeconds / (float)totalSeconds);
    }

    /// <summary>
    /// 完了したか
    /// </summary>
    /// <returns></returns>
    public bool IsCompleted()
	{
		return state == State.Completed;
	}

    /// <summary>
    /// 残り秒数
    /// </summary>
    /// <returns></returns>
    public int RemainSeconds
	{
		get
		{
			var et = endTime.Value;
			// Whole seconds, negative after the end time.
			return (int)et.ToUnixTimeSeconds() - (int)GameTime.Now.ToUnixTimeSeconds();
		}
	}

    /// <summary>
    /// 残り時間(分)
    /// </summary>
    /// <returns></returns>
    public int Minutes
	{
		get
		{
			// Integer division: 125 gives 2 minutes and 5 seconds; negative remainders give
			// negative parts.
			return RemainSeconds / 60;
		}
	}

    /// <summary>
    /// 残り時間(秒)
    /// </summary>
	public int Seconds
	{
		get
		{
			return RemainSeconds % 60;
		}
	}

	/// <summary>
	/// クリスタル消化料金を算出
	/// </summary>
	/// <returns></returns>
	public virtual int CalculateAmountOfCrystal()
	{
		return CrystalCalculator.ReduceTime(RemainSeconds);
	}

    /// <summary>
    /// 建設を完了させる
    /// </summary>
    public void ExecuteShortenTime()
    {
        state = State.Completed;
        if (OnCompleted != null) OnCompleted();
    }
}
