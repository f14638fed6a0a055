/*
 * Drives a loading progress bar with a caption and an optional tips view. Callers give the number
 * of steps with SetProgressCount and report progress with SetProgress, which sets a target ratio.
 * A coroutine started in Start then eases the displayed ratio toward that target each frame.
 * Closing the view snaps the bar back to zero, so the next load starts empty.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class ScenesLoading : TransitionBase
{
    #region Monobehaviour methods

    public override void Start()
	{
		base.Start();
		// Runs for as long as this object is active, easing the bar even when no progress is
		// reported.
		this.StartCoroutine(this.UpdateRoutine());
    }
    #endregion

    #region Public methods

    /// <summary>
    /// 滑らかにプログレスさせる用のコルーチメソッド
    /// </summary>
    /// <returns>The routine.</returns>
    private IEnumerator UpdateRoutine()
    {		
		while(true)
        {
            if (this.targetRate != this.currentRate)
            {
                float difference = this.targetRate - this.currentRate;
                // Equal to 5% of the remaining gap: current 0 and target 1 gives 0.05, and current
                // 0.5 gives 0.025, so the bar slows as it nears the target.
                float speed = difference - difference * ScenesLoading.attenuationRate;
                // Only caps forward motion; a negative gap, when the target moves backward, is not
                // limited.
                speed = Mathf.Min(speed, ScenesLoading.maxSpeed);
                this.currentRate += speed;
                this.SetRate(this.currentRate);
            }
            yield return null;
        }
    }

    /// <summary>
    /// プログレスカウントを設定
    /// </summary>
    /// <param name="count">Count.</param>
	public void SetProgressCount(int count)
    {
        this.progressCount = count;
    }

    /// <summary>
    /// プログレスを設定
    /// </summary>
    public void SetProgress(int progress, string text, bool force = false)
	{
        if (this.progressCount > 0)
        {
			// Example: count 4 and progress 1 gives 0.25; a progress above the count gives a ratio
			// over 1, which SetRate clamps to a full bar.
			this.targetRate = (float) progress / (float) this.progressCount;
        }
        else
        {
            // With no count set, any progress report counts as complete.
            this.targetRate = 1f;
        }

		this.SetText(text);
        
        // force skips the easing and shows the target ratio at once.
        if(force)
        {
            this.currentRate = this.targetRate;
            this.SetRate(this.currentRate);
        }
    }

    /// <summary>
    /// 文章を設定
    /// </summary>
    /// <param name="text">Text.</param>
	private void SetText(string text)
	{
		this.description.text = text;
	}

    /// <summary>
    /// バーの値を設定
    /// </summary>
    /// <param name="rate">Rate.</param>
	private void SetRate(float rate)
	{
		rate = Mathf.Clamp01(rate);
		this.slider.value = rate;
	}
    
	/// <summary>
    /// tipsの表示を切り替える
    /// </summary>
    /// <param name="activate">If set to <c>true</c> activate.</param>
    public void SetTips(bool activate)
    {
        if (activate)
        {
            if (this.tipsView == null)
            {
                // Created once and kept as a child, so later calls only reopen it.
                this.tipsView = SingletonBehaviour<UIManager>.Instance.GenerateUI<LoadingTipsView>("LoadingTipsView");
                this.AddChild(this.tipsView);
            }
            this.tipsView.Open();
        }
        else
        {            
            if (this.tipsView != null)
            {
                // Close keeps the instance, so turning tips on again reopens the same view.
                this.tipsView.Close(false);
            }
        }
    }

    protected override void OnDisappear()
    {
        // Reset with force so the next opening does not animate down from the previous value.
        this.SetProgress(0, string.Empty, true);
        base.OnDisappear();
    }

    #endregion

    [SerializeField]
	private UISlider slider;
    [SerializeField]
    private UILabel description;

	private int progressCount; //100%になる基準
	private float targetRate; //目的のプログレス割合
	private float currentRate; //現在のプログレス割合

	private const float attenuationRate = 0.95f; //目的プログレスに近づいた時の減衰率
	private const float maxSpeed = 0.05f; //プログレスの最大スピード

	private LoadingTipsView tipsView;
}
