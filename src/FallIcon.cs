/*
 * Floating cost icon that appears at a given position. Initialize stores the mode, moves the icon
 * under the UI camera, shows the matching icon with its sound, labels the amount as a negative
 * number, and shifts the TweenPosition endpoints by the start point. FinishTweenAlpha subtracts
 * money or crystal amounts from the in-game UI display, invokes onFinish and destroys the object.
 * In product mode the sprite can be loaded from an asset path.
 */
using UnityEngine;
using System;

/// <summary>
/// 落下アイコン
/// </summary>
public class FallIcon : MonoBehaviour 
{
	[SerializeField]
	private UISprite moneyIcon;
	[SerializeField]
	private UISprite diamondIcon;
	[SerializeField]
	private UI2DSprite productIcon;
	[SerializeField]
	private UILabel amountLabel;
	private Vector3 startPos;

	// ターゲットとなるカメラ
	private Camera targetCamera;
	// 終了処理
	public Action onFinish;

	public enum Mode {
		Money, Crystal, Product
	}

	private Mode mode;
	private int amount;

	[SerializeField]
	private string moneySe = "se_common_use";
	[SerializeField]
	private string diamondSe = "se_common_pay_use"; 
	[SerializeField]
	private string productSe = string.Empty;
	/// <summary>
	/// アイコンの切り替え
	/// </summary>
	private void SwitchSprite()
	{
		// All three icons are hidden first, so only the icon for the current mode ends up visible.
		moneyIcon.gameObject.SetActive( false );
		diamondIcon.gameObject.SetActive( false );
		productIcon.gameObject.SetActive( false );

		switch( mode ) {
			case Mode.Money:
				moneyIcon.gameObject.SetActive( true );
				SingletonBehaviour<SoundManager>.Instance.PlaySound( moneySe );
				break;
			case Mode.Crystal:
				diamondIcon.gameObject.SetActive( true );
				SingletonBehaviour<SoundManager>.Instance.PlaySound( diamondSe );
				break;
			case Mode.Product:
				SingletonBehaviour<SoundManager>.Instance.PlaySound( productSe );
				productIcon.gameObject.SetActive( true );
				break;
		}
	}

	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="mode">モード切替 money crystal </param>
	/// <param name="startPosition">出現座標</param>
	/// <param name="amount">金額</param>
	public void Initialize( Mode mode, Vector3 startPosition, int amount, string imagePath = null )
	{
		this.mode = mode;
		_Initialize( startPosition, amount, imagePath );
	}

	private void _Initialize( Vector3 startPosition, int amount, string imagePath )
	{
		this.amount = amount;
		transform.parent = SingletonBehaviour<UIManager>.Instance.Camera.transform;
		Util.Normalize( transform );
		SetParameter( startPosition );
		SwitchSprite();
		// Shown as a deduction; for example, an amount of 120 displays as -120.
		amountLabel.text = (-amount).ToString();
		if( imagePath != null ) {
			// The product sprite is assigned inside the asset manager's callback, not directly
			// here.
			SingletonBehaviour<AssetManager>.Instance.Get( imagePath, (Sprite sprite) => {
				productIcon.sprite2D = sprite;
			} );
		}

		Vector3 targetPos = startPos;
		var uiRoot = SingletonBehaviour<UIManager>.Instance.Camera.transform.parent.gameObject;
		// Each axis is divided by the UI root's scale; for example, x 0.5 at a scale of 0.0025
		// gives 200. Depth is set to 0.
		targetPos.x = targetPos.x / uiRoot.transform.lossyScale.x;
		targetPos.y = targetPos.y / uiRoot.transform.lossyScale.y;
		targetPos.z = 0;
		transform.position = targetPos;

		var tween = this.gameObject.GetComponent<TweenPosition>();
		// The prefab's tween endpoints are shifted by the start point, so they act as offsets from
		// where the icon appears.
		tween.from += targetPos;
		tween.to += targetPos;
	}
	/// <summary>
	/// 必要なパラメーターをセット
	/// </summary>
	/// <param name="start"> 発生スタート座標 </param>
	protected void SetParameter( Vector2 start )
	{
		startPos = start;
	}

	/// <summary>
	/// アニメーション終了後の処理
	/// </summary>
	public void FinishTweenAlpha()
	{
		// Product mode has no counter to reduce and goes straight to the callback.
		switch( mode ) {
			case Mode.Money:
				IngameController.Instance.IngameUIRoot.DecreaseMoney( amount );
				break;
			case Mode.Crystal:
				IngameController.Instance.IngameUIRoot.DecreaseCrystal( amount );
				break;
		}
		if( onFinish != null ) {
			onFinish();
		}
		GameObject.Destroy( this.gameObject );
	}
}
