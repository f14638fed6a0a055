/*
 * One row of the tutor selection list: it shows a tutor's avatar, name and text, and its ask
 * button opens the period selection window for that tutor. The tutor passed to Initialize is kept
 * for the button.
 */
using UnityEngine;

public class TutorSelectItem : MonoBehaviour {

	private const int avatarDepth = 310;

	[SerializeField]
	private UILabel nameLabel;
	[SerializeField]
	private UILabel descriptionLabel;
	[SerializeField]
	private GameObject avatorPos;

	
	/// <summary>
	/// Set by Initialize; OnAskButton passes it on to the period window.
	/// </summary>
	private MstTutor mst;						///< マスター情報
	private TutorSetPeriodWindow window; //指定期間を入力するウィンドウUI
	
	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="mst"></param>
	public void Initialize(MstTutor mst)
	{
		NGUIAvatarControl avatar = SingletonBehaviour<AvatarManager>.Instance.AcquireNGUIAvatar(mst.AvatarModel, this.avatorPos, TutorSelectItem.avatarDepth);
		string teacherAnimationName = SingletonBehaviour<NPCAvatarManager>.Instance.GetTeacherAnimationName(mst.AvatarModel.npc);
		avatar.AnimationChange(AnimationStatus.Idle, teacherAnimationName);
		avatar.transform.localPosition = Vector3.zero;
		
		this.nameLabel.text = mst.name;
		this.descriptionLabel.text = mst.text;
		this.mst = mst;
	}
	
	/// <summary>
	/// 注文ボタン
	/// </summary>
	public void OnAskButton()
	{
        //windowが立ち上がっていないなら
        if (this.window == null)
        {            
            // Initialize is called right after PresentUI, so the window has its tutor before its
            // Start builds the view.
            this.window = SingletonBehaviour<UIManager>.Instance.PresentUI<TutorSetPeriodWindow>("TutorSetPeriodWindow");
            this.window.Initialize(mst);
        }
	}
}
