/*
 * Window hosting the avatar creation steps in its own switch-type navigation, with sounds for
 * opening, moving forward and going back. Awake builds the navigation with the push and pop hooks
 * and sets up the butler avatar. Start then adds the gender view as the root step.
 */
using UnityEngine;

public class AvatarCreateWindow : BaseUI
{
	private GenderSelectView genderView;
	
	[SerializeField] private UIAvatar butler;

    public string forwardSe;
    public string backSe;
    /// <summary>
    /// Open, OnPushUI and OnPopUI play no sound when their name is empty.
    /// </summary>
    public string openSe = "se_common_open";
	
	void Start()
	{
		if (genderView == null)
		{
			genderView = SingletonBehaviour<UIManager>.Instance.GenerateUI<GenderSelectView>("AvatarCreate_01_Gender");
			SetRootUI(genderView);
		}
	}
	
	public override void Awake()
	{
        base.Awake();
		localNavigation = new NavigationController(this, NavigationController.NavigationType.Switch) {
			OnPushUI = OnPushUI,
			OnPopUI = OnPopUI
		};
		
		butler.ReceiveSetting(AvatarModel.Dummy.Butler, null, false, null, false);
	}
	
	public override void Open(bool animation)
	{
		// Open and Close return without doing anything while IsAnimating is true.
		if(IsAnimating)
		{
			return;
		}
		
		if (openSe != string.Empty)
        {
            SingletonBehaviour<SoundManager>.Instance.PlaySound(openSe);
        }

		// Takes the next NGUI panel depth not yet in use as this window's base depth before
		// opening.
		BaseDepth = UIPanel.nextUnusedDepth;
        base.Open(animation);
	}

	public override void Close(bool animation)
	{
		if(IsAnimating)
		{
			return;
		}
        base.Close(animation);
	}

    protected override void OnAppear()
    {
        base.OnAppear();
    }
	
	public void SetRootUI(BaseUI ui)
	{
		AddChild(ui);
		localNavigation.PushUI(ui, false);
	}
	
	public virtual void OnCloseButtonClicked()
    {
		Close();
    }
	
	public void OnPushUI(BaseUI ui)
    {
		// A count above 1 keeps the forward sound off while only the root view is in the
		// navigation.
		if (localNavigation.Count > 1 && forwardSe != string.Empty)
        {
            SingletonBehaviour<SoundManager>.Instance.PlaySound(forwardSe);
        }
    }
	
	public void OnPopUI(BaseUI ui)
    {
		if (backSe != string.Empty)
        {
            SingletonBehaviour<SoundManager>.Instance.PlaySound(backSe);
        }
    }
}
