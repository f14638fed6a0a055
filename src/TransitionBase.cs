/*
 * Base class for screen transitions, built on BaseUI open and close. Transit opens or closes the
 * view and waits until the matching appear or disappear callback clears isPlaying, so the caller
 * can yield on it until the transition is done.
 */
using System.Collections;
using UnityEngine;


public abstract class TransitionBase : BaseUI
{
    #region Monobehaviour methods
    public virtual void Start()
    {
		// Shows the view at once, without animation, unless a Transit has already begun before
		// Start.
		if (!this.isPlaying)
		{
            Open(false);
		}
    }
    #endregion

    #region Public methods
	/// <summary>
	/// 何かする時に呼ばれるコルーチ
	/// </summary>
	/// <returns>The transition.</returns>
	/// <param name="dir">True：終了, False：開始</param>
    public IEnumerator Transit(bool dir)
    {
		this.isPlaying = true;
		
		if(dir)
		{
			// Closing a view that is already closed, or opening one that is already open, ends at
			// once without waiting.
			if(this.IsOpen)
			{
				Close();
			}else{
				yield break;
			}
		}else
		{
			if(this.IsOpen)
			{
				yield break;
			}else{
				Open();
			}
		}
		
		while(this.isPlaying)
		{
			yield return null;
		}
    }
    #endregion
	
    /// <summary>
    /// BaseUI#Appear to SetActive(true)
    /// </summary>
    protected override void OnAppear()
    {
		base.OnAppear();
		// 再生中フラグをfalseに
		this.isPlaying = false;
    }
	
    /// <summary>
    /// BaseUI#Disappear to SetActive(false)
    /// </summary>
    protected override void OnDisappear()
    {
		base.OnDisappear();
		// 再生中フラグをfalseに
		this.isPlaying = false;
    }

	/// <summary>
	/// Set by Transit and cleared by OnAppear or OnDisappear, which ends Transit's wait loop.
	/// </summary>
	protected bool isPlaying; // 再生中フラグ
}
