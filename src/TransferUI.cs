/*
 * Placement controls for moving a facility, either one already placed or one bought from a shop.
 * Initialize records the starting position and direction, starts the move and shows only the
 * buttons that apply. Dragging then moves the facility, and Update keeps the UI over it on screen.
 * Confirming needs free space, then commits the shop purchase or rebirth, or informs the model and
 * territory. Cancel, the back button or lack of space restore the start values and undo any shop
 * action. Every path ends with a close that invokes OnClose.
 */
using UnityEngine;
using System.Collections;

public class TransferUI : BaseUI {

	private FacilityBase facility;
	private Vector3 startPosition;
	private FacilityModel.Direction startDirection;
	private bool picked;
	public System.Action OnClose;

	[SerializeField]
	private UIGrid grid;

	[SerializeField]
	private UIButton okButton;

	[SerializeField]
	private UIButton putbackButton;

	[SerializeField]
	private UIButton rotateButton;

	protected Shop shop;

	public TransferUI()
	{
	}

	public FacilityBase Facility {
		get {
			return facility;
		}
	}

	public void Initialize( FacilityBase facilityBase, Shop shop = null )
	{
		this.facility = facilityBase;
		this.shop = shop;

		// Starts out picked, so the first drag moves the facility even if it did not start on it.
		picked = true;
		SingletonBehaviour<IngameCamera>.Instance.IntoFingerPointMode();

		startPosition = facility.Position;
		startDirection = facility.Direction;
		facility.MoveStart();

		if( !facility.Model.Mst.rotatable ) {
			rotateButton.gameObject.SetActive( false );
		}

		DisplayPutBackButtonCheck();

		ShopMockupLoadCheck();

		UpdatePosition();
	}

	public void OnMoveEnd()
	{
		// If there is no space, a notice is shown and the cancel path restores the old spot and
		// closes.
		if( !facility.IsPutable() ) {
			SingletonBehaviour<FieldMessageNoticer>.Instance.NoticeMessage( "スペースがありません", facility.Position, 2, SeType.Normal );
			OnMoveCancel();
			return;
		}

		facility.UpdateModelTransform();
		facility.MoveEnd();

		if( shop != null ) {
			if( shop.CurrentStatus == Shop.Status.Rebirth ) {
				shop.RebirthFacility();

				// 購入音
				SingletonBehaviour<SoundManager>.Instance.PlaySound( "se_common_decide" );
			} else {
				shop.Buy();
			}
		} else {
			// モデル側に通知
			facility.Model.Move( null );

			// 施設配置
			SingletonBehaviour<IngameTerritory>.Instance.Put( facility );

			// 配置OK音
			SingletonBehaviour<SoundManager>.Instance.PlaySound( "se_common_decide" );
		}

		Close();
	}

	public void OnMoveCancel()
	{
		// Restored before MoveEnd, so the facility ends up at its starting spot and facing.
		facility.Position = startPosition;
		facility.Direction = startDirection;

		facility.MoveEnd();

		if( shop != null ) {
			if( shop.CurrentStatus == Shop.Status.Rebirth ) {
				shop.CancelRebirthFacility();
			} else {
				shop.BuyCancel();
			}
		}

		// 配置はずし音
		SingletonBehaviour<SoundManager>.Instance.PlaySound( "se_common_cancel", -1 );

		Close();
	}

	// 角度切り替え
	public void OnAngleChange() {
		// Any direction other than Front becomes Front.
		if( facility.Direction == FacilityModel.Direction.Front )
			facility.Direction = FacilityModel.Direction.Back;
		else
			facility.Direction = FacilityModel.Direction.Front;

		facility.UpdatePutAnimation();
	}

	public void OnPutBack() {
		// Only decoration facilities can be put back; for any other facility the UI stays open.
		var decorationFacility = facility as DecorationFacility;
		if( decorationFacility != null ) {
			decorationFacility.Unset();
			Close();
		}
	}

	private void Update()
	{
		UpdatePosition();
	}

	public void OnDrag(DragGesture gesture)
	{
		switch( gesture.Phase ) {
			case ContinuousGesturePhase.Started:
				// A drag picks the facility again only when it starts on the facility itself;
				// other drags leave picked unchanged.
				if( gesture.Selection == facility.gameObject ) {
					picked = true;
					SingletonBehaviour<IngameCamera>.Instance.IntoFingerPointMode();
				}
				break;
			case ContinuousGesturePhase.Updated:
				if( picked ) {
					var finger = gesture.Fingers[0];
					Vector3 position = UnityEngine.Camera.main.ScreenToWorldPoint( finger.Position );
					UpdateFacilityPosition( position );
				}
				break;
			case ContinuousGesturePhase.Ended:
				SingletonBehaviour<IngameCamera>.Instance.IntoDragMode();
				picked = false;
			break;
		}
	}

	private void UpdateFacilityPosition(Vector3 position)
	{
		// This offset places the facility's center point, adjusted by its grid offset, under the
		// finger, and its z stays unchanged.
		Vector3 offset = facility.Position - facility.AdjustGridBaseVector() - facility.GetCenterPoint();
		offset.z = 0.0f;
		position.z = facility.Position.z;
		facility.Position = position + offset;
	}

	private void UpdatePosition()
	{
		// Projects the facility from the main camera to the screen and back through the UI camera,
		// so the controls follow it as the view moves.
		Vector3 position = UnityEngine.Camera.main.WorldToScreenPoint( facility.Position );
		position = UICamera.mainCamera.ScreenToWorldPoint( position );
		position.z = 0.0f;
		transform.position = position;
	}

	public override void Close( bool animation )
	{
		if (OnClose != null) {
			OnClose.Invoke();
		}

		base.Close( animation );
	}

	public override bool Escape( bool animation )
	{
		// 戻るボタン無効ならば何もしない
		if( disableBackButton ) {
			return false;
		}

		// アニメーション中ならなにもしない
		if( IsAnimating ) {
			return false;
		}

		// 閉じる前に配置してあった場所に戻す
		OnMoveCancel();
		return true;
	}

	// 戻すボタンの表示チェック
	private void DisplayPutBackButtonCheck()
	{
		// 非表示対象の施設か？
		if( !facility.Model.Mst.IsDecoration() ) {
			putbackButton.gameObject.SetActive( false );
			return;
		}

		// ショップからの配置か？
		if( shop != null ) {
			putbackButton.gameObject.SetActive( false );
			return;
		}

		// Only a decoration placed from the field, not one bought from a shop, gets the put-back
		// button.
		putbackButton.gameObject.SetActive( true );
	}

	private void ShopMockupLoadCheck()
	{
		if( facility is FacilityShopMockup ) {
			StartCoroutine( WaitForShopMockupLoad() );
		}
	}

	private IEnumerator WaitForShopMockupLoad()
	{
		var mockup = facility as FacilityShopMockup;
		// OK stays disabled until the mockup reports it is loaded, which is checked once per
		// frame.
		okButton.isEnabled = false;
		while( !mockup.IsLoaded ) {
			yield return null;
		}
		okButton.isEnabled = true;
	}
}
