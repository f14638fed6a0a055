/*
 * Keeps a speech balloon over the butler avatar on screen. Initialize stores the avatar, sets the
 * text and shows the right-hand balloon, and each frame the balloon is moved to the avatar's world
 * position plus an offset, projected through the main camera into UI space. Reverse mirrors the
 * balloon and switches it to the left-hand variant.
 */
using UnityEngine;

public class ButlerFieldMessage : BaseUI {
	
	private AvatarControl butler;				///< バトラー
	/// <summary>
	/// World-space offset added to the avatar position before projecting; Initialize sets it to
	/// (offsetX, 70, 0), and Reverse sets x to 0.
	/// </summary>
	private Vector3 offset;	                   ///< フキダシの相性を調整

	[SerializeField]
	private UILabel message;
	
	[SerializeField]
	private Transform balloonRight;
	[SerializeField]
	private Transform balloonLeft;
	[SerializeField]
	private Transform balloon;
	
	/// <summary>
	/// フィールドメッセージ初期化
	/// </summary>
	/// <param name="butler"></param>
	/// <param name="message"></param>
	/// <param name="isResizeFreely">デフォルトfalse サイズを可変にするか</param>
	public void Initialize(AvatarControl butler, string message, bool isResizeFreely = false, float offsetX = 30f)
	{
		this.butler = butler;
		this.message.text = message;
		// サイズを調整
		if (isResizeFreely)
		{
			// Width 0 with ResizeFreely lets the label size itself to the text instead of wrapping
			// at a fixed width.
			this.message.width = 0;
			this.message.overflowMethod = UILabel.Overflow.ResizeFreely;
		}
		offset = new Vector3(offsetX, 70f, 0);
		
		// Each Initialize resets to the right-facing balloon, so a later Reverse is needed to face
		// left again.
		balloonRight.gameObject.SetActive(true);
		balloonLeft.gameObject.SetActive(false);
	}
	
	void Update()
	{
		if (this.butler != null)
		{
			ApplyLocalOffset();
		}
	}
	
	/// <summary>
	/// スクリーン座標に変換したバルーンの座標を
	/// オフセットを足しつつローカル座標に変換する
	/// </summary>
	private void ApplyLocalOffset()
	{   //スクリーン座標に変換
		// World point to screen pixels through the main camera, then back into the UI camera's
		// world space, so the balloon tracks the avatar while the field camera moves.
		Vector3 position = Camera.main.WorldToScreenPoint(this.butler.transform.position + offset);
		// ローカル座標に変換
		position = UICamera.mainCamera.ScreenToWorldPoint(position);
		// ゲームの平面ではzは0
		position.z = 0 ;
		this.transform.position = position;
	}
	
	/// <summary>
	/// 左右反転
	/// </summary>
	public void Reverse()
	{
		Vector3 scall = this.transform.localScale;
		// Uses -Abs so that repeated calls keep the x scale negative instead of flipping it back.
		scall.x = -Mathf.Abs(scall.x);
		this.transform.localScale = scall;
		this.balloon.transform.localScale = scall;
		this.balloonLeft.localScale = scall;
		
		this.balloonRight.gameObject.SetActive(false);
		this.balloonLeft.gameObject.SetActive(true);
		
		// With the mirrored balloon the horizontal offset is dropped, so the balloon sits directly
		// above the avatar.
		this.offset.x = 0;
	}
}
