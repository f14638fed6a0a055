/*
 * Shows one grade of an achievement in one of three looks by toggling two child objects and the
 * sprite that the color tween animates. UpdateView chooses the look from a State.
 * PlayAchieveEffect turns on the Animator that Start switched off, so the effect plays only after
 * that call.
 */
using UnityEngine;

/// <summary>
/// 実績アイコン
/// </summary>
public class AchievementIcon : MonoBehaviour
{
	// 状態
	public enum State
	{
		// 未達成
		Nonattainment,
		// 達成可能
		Achievable,
		// 実績解除済み
		Achieved
	}

	[SerializeField]
	private GameObject nonattainment;
	[SerializeField]
	private GameObject achieved;
	// 達成可能のアニメーション
	[SerializeField]
	private TweenColor achievableTween;
	// 達成時のエフェクト	
	[SerializeField]
	private Animator animator;

	// アニメーション実行する為、達成可能アイコンのコンポーネントを参照する
	private UISprite tweenSprite;

	// Unityイベント
	private void Awake()
	{
		// Cached once so that UpdateView can switch the pulsing sprite on and off. The tween's
		// object is expected to carry a UISprite.
		tweenSprite = achievableTween.GetComponent<UISprite>();
	}
	// Unityイベント
	private void Start()
	{
		// Keeps the achieve effect from playing when the icon loads.
		animator.enabled = false;
	}

	/// <summary>
	/// アイコンの描画を切り替える
	/// </summary>
	/// <param name="achieveState">Achieve state.</param>
	public void UpdateView(State achieveState)
	{
		switch (achieveState) {

		// 非達成
		case State.Nonattainment:
			achieved.SetActive(false);
			nonattainment.SetActive(true);
			tweenSprite.enabled = false;
			break;
		// 達成可能
		case State.Achievable:
			achieved.SetActive(false);
			nonattainment.SetActive(true);
			tweenSprite.enabled = true;
			break;
		// 実績解除済み
		case State.Achieved:
			achieved.SetActive(true);
			nonattainment.SetActive(false);
			tweenSprite.enabled = false;
			break;
		}
	}

	/// <summary>
	/// 実績獲得エフェクトを表示する
	/// ※Unityエディタ上で設定
	/// </summary>
	public void PlayAchieveEffect()
	{
		animator.enabled = true;
	}
}
