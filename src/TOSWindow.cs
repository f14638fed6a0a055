/*
 * Terms-of-service window that downloads its text over HTTP when it starts. The OK button stays
 * disabled until the text has been applied and the open animation has finished, which OnAppear
 * reports. Agreeing just closes the window; disagreeing returns to the title scene.
 */
using System;
using UnityEngine;

public class TOSWindow : WindowUI
{
	[SerializeField]
	private UILabel text;
	[SerializeField]
	private UIButton okButton;
	private bool animated;

	public void Start ()
	{
		StartCoroutine (LoadTermsOfService ());
	}

	private System.Collections.IEnumerator LoadTermsOfService ()
	{
		okButton.isEnabled = false;
		var textPath = OfficialSite.PolicyAssetUrl + "/TermsOfService.txt";
		bool loaded = false;

		// 文面のロード
		ZaldeTia.HTTP.Get (
			new Uri (textPath),
			null,
			(http) => {
				// 既に閉じられている
				if (this == null) {
					// The response can arrive after the window is destroyed. Unity's null check on
					// this skips the label update in that case, and the coroutine stops along with
					// the object.
					return;
				}

				// エラー
				if (!http.response.IsSuccess) {
					throw new Exception ("text of TermsOfService load error");
				}
				// バックグラウンドの読み込みが終わったら、データを反映する
				text.text = http.response.DataAsText;
				// UILabelの横幅が再設定されるため、BoxColliderの再設定を行う
				NGUITools.UpdateWidgetCollider (text.gameObject);
				// Together with animated, this flag is polled each frame by the loop below; the OK
				// button is enabled only when both are set.
				loaded = true;
			},
		(http) => { throw new Exception ("text of TermsOfService load error"); }
		);

		// 読み込みと開く演出完了を待つ
		while (!animated || !loaded) {
			yield return null;
		}
		okButton.isEnabled = true;
	}

	protected override void OnAppear ()
	{
		base.OnAppear ();
		animated = true;
	}

	public void OnAgreeButton ()
	{
		Close ();
	}

	public void OnDisagreeButton ()
	{
		SceneController.Current.ReturnToTitle ();
	}

}
