/*
 * Lets the player pick how long a tutor stays: short, middle or long, each with its own hours and
 * diamond price from the master config. When the free first call is available, only the short
 * option is enabled and labelled free, and it asks through a plain confirm dialog; otherwise every
 * option goes through the diamond use window. Both paths end in OnExecuteRequestTutor, which
 * creates the tutor on the server, applies the diamond cost, closes all UI and hands the tutor to
 * the nursery. A held dialog blocks further requests.
 */
using UnityEngine;

public class TutorSetPeriodView : BaseUI {
	
	private const int avatarDepth = 310;

	[SerializeField]
	private UILabel descriptionLabel;
	[SerializeField]
	private GameObject avatorPos;
	[SerializeField]
	private UIButton shortHourButton;
	[SerializeField]
	private UIButton middleHourButton;
	[SerializeField]
	private UIButton longHourButton;
	[SerializeField]
	private UILabel shortDiamondLabel;
	[SerializeField]
	private UILabel middleDiamondLabel;
	[SerializeField]
	private UILabel longDiamondLabel;
	[SerializeField]
	private UILabel shortHourLabel;
	[SerializeField]
	private UILabel middleHourLabel;
	[SerializeField]
	private UILabel longHourLabel;
	[SerializeField]
	private GameObject shortDiamondDisable;
	[SerializeField]
	private GameObject middleDiamondDisable;
	[SerializeField]
	private GameObject longDiamondDisable;

	private UseDiamondWindow useDiamondWindow;
	private ConfirmDialog confirm;

	
	private MstTutor mst;						///< マスター情報
	private bool isFirst = true;				///< 専属アドバイザー初回を管理するフラグ
	private string commentText = string.Empty;	///< ConfirmDialog用コメント
	private string okText = string.Empty;		///< ConfirmDialog用OKボタン文言
	private string cancelText = string.Empty;	///< ComfirmDialog用キャンセルボタン文言
	
	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="mst"></param>
	public void Initialize(MstTutor mst)
	{
		this.mst = mst;
		// Read once here; the labels and button states below both follow this value.
		this.isFirst = TutorModel.CanCalledFreeTutor;
		
		NGUIAvatarControl avatar = SingletonBehaviour<AvatarManager>.Instance.AcquireNGUIAvatar(mst.AvatarModel, this.avatorPos, TutorSetPeriodView.avatarDepth);
		string teacherAnimationName = SingletonBehaviour<NPCAvatarManager>.Instance.GetTeacherAnimationName(mst.AvatarModel.npc);
		avatar.AnimationChange(AnimationStatus.Idle, teacherAnimationName);
		avatar.transform.localPosition = Vector3.zero;
		
		this.descriptionLabel.text = mst.description;
		this.SetLabels(this.isFirst);
		if(this.isFirst == false)
		{
			this.middleHourButton.isEnabled = true;
			this.longHourButton.isEnabled = true;
			// No disable overlay is shown when every option is paid.
			this.shortDiamondDisable.SetActive(false);
			this.middleDiamondDisable.SetActive(false);
			this.longDiamondDisable.SetActive(false);
			return;
		}
		else
		{
			this.middleHourButton.isEnabled = false;
			this.longHourButton.isEnabled = false;
			this.shortDiamondDisable.SetActive(false);
			// The middle and long options are greyed out, leaving only the free short option.
			this.middleDiamondDisable.SetActive(true);
			this.longDiamondDisable.SetActive(true);
		}
	}
	
	/// <summary>
	/// ラベル置き換え
	/// </summary>
	private void SetLabels(bool isFirst)
	{
		MstConfig.TutorPrices prices = Mst.Instance.mstConfig.tutorPrices;

		//初回は特別なのでtutorPrice参照なし
		if (isFirst)
		{
			this.shortDiamondLabel.text = Localization.Get("TutorSetPeriodView.FirstFree");
		}
		else
		{
			this.shortDiamondLabel.text = prices.lowerPrice.ToString();
		}
		this.middleDiamondLabel.text = prices.middlePrice.ToString();
		this.longDiamondLabel.text = prices.highPrice.ToString();

		// Example: lowerHour 1 gives "1" followed by the localized hour unit.
		this.shortHourLabel.text = prices.lowerHour.ToString() + Localization.Get("GameTime.Hour");
		this.middleHourLabel.text = prices.middleHour.ToString() + Localization.Get("GameTime.Hour");
		this.longHourLabel.text = prices.highHour.ToString() + Localization.Get("GameTime.Hour");
	}
	
	/// <summary>
	/// ダイヤモンド消費確認ダイアログ
	/// </summary>
	/// <param name="hour"></param>
	/// <param name="requireCrystal"></param>
	private void OpenUseDiamondWindow(int hour, int requireCrystal)
	{
		// 他のダイアログ表示を制御
		if (this.useDiamondWindow != null || this.confirm != null)
		{
			return;
		}

		//文言セット
		this.commentText = Localization.Format("TutorSetPeriodView.ConfirmMessage.UseCrystalTutorCreate", new object[]{ this.mst.name });//Aを依頼するとダイヤモンドを0@skin=Nursery@個消費します。よろしいですか？
		this.okText = Localization.Get("Common.Dialog.YesButtonText");
		this.cancelText = Localization.Get("Common.Dialog.NoButtonText");
		
		this.useDiamondWindow = UseDiamondWindow.Generate(this.commentText, requireCrystal, this.okText, this.cancelText, string.Empty);
		// The diamond window passes back a method that applies the cost; it is called only after
		// the server request returns.
		this.useDiamondWindow.onUseCrystal = (applyMethod) =>
		{
			this.OnExecuteRequestTutor(hour, requireCrystal, applyMethod);
		};
	}
	
	/// <summary>
	/// 実際の請求発行メソッド
	/// </summary>
	/// <param name="hour"></param>
	private void OnExecuteRequestTutor(int hour, int needCrystal, System.Action<int, Vector3> applyMethod = null)
	{
		// UI stays locked until the create callback runs.
		SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Normal);

		TutorModel.Create(hour, mst.category, (TutorModel m) => {

			SingletonBehaviour<UIManager>.Instance.Unlock();

			if(applyMethod != null)
			{
				// Applies the diamond cost only now, after the server answered; the free path
				// passes no method, so nothing is taken.
				applyMethod(needCrystal, Vector3.zero);
			}

			SingletonBehaviour<UIManager>.Instance.CloseAllUI();
			// On a null result a local model is built that starts now and ends hour hours later,
			// so the nursery still gets a tutor.
			if (m == null)
			{
				GameTime now = GameTime.Now;
				Debug.LogWarning("CallTutor null");
				m = new TutorModel();
				m.category = mst.category;
				m.createdAt = now;
				m.completeAt = now.AddHours(hour);
			}
			CallTutor(m);
		});
	}

	private void CallTutor(TutorModel tutorModel)
	{
		NurseryFacility nursery = SingletonBehaviour<FacilityManager>.Instance.Nursery;
		nursery.CallTutor(tutorModel);
	}
	
	/// <summary>
	/// ダイヤモンド消費確認ダイアログを閉じる
	/// </summary>
	private void CloseDiamondWindow()
	{
		if (this.useDiamondWindow != null)
		{
			this.useDiamondWindow.Close();
		}
	}
	
	/// <summary>
	/// 30分ボタンタップ
	/// </summary>
	public void OnShortHourClicked()
	{
		// 他のダイアログ表示を制御
		if (this.useDiamondWindow != null || this.confirm != null)
		{
			return;
		}
		
		MstConfig.TutorPrices price = Mst.Instance.mstConfig.tutorPrices;
		// The free path skips the diamond window and requests the short duration for 0 diamonds.
		if (isFirst == false)
		{
			this.OpenUseDiamondWindow(price.lowerHour, price.lowerPrice);
		}
		else
		{
			confirm = ConfirmDialog.Generate(
				Localization.Format("TutorSetPeriodView.ConfirmMessage.FreeTutorCreate", new object[]{ this.mst.name }),		//Aを依頼しますがよろしいですか？
				Localization.Get("Common.Dialog.YesButtonText"),				//はい
				Localization.Get("Common.Dialog.NoButtonText"),					//いいえ
				null,
				false
			);
			confirm.onOK = (c) => 
			{ 
				this.OnExecuteRequestTutor(price.lowerHour, 0);
			};
		}
	}
	
	/// <summary>
	/// 1時間ボタンタップ
	/// </summary>
	public void OnMiddleHourClicked()
	{
		MstConfig.TutorPrices price = Mst.Instance.mstConfig.tutorPrices;
		// Takes no guard here; OpenUseDiamondWindow checks for a held dialog itself.
		this.OpenUseDiamondWindow(price.middleHour, price.middlePrice);
	}
	
	/// <summary>
	/// 3時間ボタンタップ
	/// </summary>
	public void OnLongHourClicked()
	{
		MstConfig.TutorPrices price = Mst.Instance.mstConfig.tutorPrices;
		this.OpenUseDiamondWindow(price.highHour, price.highPrice);
	}
}
