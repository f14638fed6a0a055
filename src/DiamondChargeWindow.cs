/*
 * Hosts the diamond charge flow in a window. Start shows an age verification view as the root.
 * Once verification reports an age and monthly total, the charge view is pushed on the local
 * navigation and initialized with them. Charged becomes true after a successful purchase, and
 * onWillDisappear fires both when the window disappears and on destroy.
 */
using System;
using UnityEngine;

public class DiamondChargeWindow : WindowUI
{
	public Action onWillDisappear;
	public bool Charged { get { return this.charged; } }

	AgeVerificationView verificationView;
	DiamondChargeView chargeView;

	bool charged;

	void Start()
	{
		if(this.verificationView == null)
		{
			this.verificationView = SingletonBehaviour<UIManager>.Instance.GenerateUI<AgeVerificationView>("AgeVerificationView");
			this.verificationView.OnVerified = OnAgeVerification;
			SetRootUI(this.verificationView);
		}
	}

	void OnAgeVerification(AgeVerificationView.Age age, int monthTotalPrice)
	{
		if(this.chargeView == null)
		{
			this.chargeView = SingletonBehaviour<UIManager>.Instance.GenerateUI<DiamondChargeView>("DiamondChargeView");
			this.localNavigation.PushUI(this.chargeView, true);
			this.chargeView.OnPaid = OnCrystalCharged;
			this.chargeView.Initialize(age, monthTotalPrice);
			this.AddChild(this.chargeView);
		}
	}

	private void OnCrystalCharged()
	{
		this.charged = true;
	}

	protected override void WillDisappear()
	{
		base.WillDisappear();
		if(this.onWillDisappear != null)
			this.onWillDisappear();
	}

	void OnDestroy()
	{
		if(this.onWillDisappear != null)
			this.onWillDisappear();
	}
}
