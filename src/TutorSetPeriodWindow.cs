/*
 * Window that holds the chosen tutor and on start creates the period view once, sets it as the
 * root UI and passes the tutor to it.
 */
using UnityEngine;

public class TutorSetPeriodWindow : WindowUI {
	
	private TutorSetPeriodView periodView;			///< 指定期間を入力するView
	private MstTutor mst;							///< マスター情報
	
	///<summary>
	///初期化
	///</summary>
	public void Initialize(MstTutor mst)
	{
		// Has to run before Start, since Start passes this tutor to the view.
		this.mst = mst;
	}
	
	/// <summary>
	/// 起動
	/// </summary>
	private void Start()
	{
		if (this.periodView == null)
		{
			this.periodView = SingletonBehaviour<UIManager>.Instance.GenerateUI<TutorSetPeriodView>("TutorSetPeriodView");
			this.SetRootUI(this.periodView);
            this.periodView.Initialize(mst);
		}
	}	
}
