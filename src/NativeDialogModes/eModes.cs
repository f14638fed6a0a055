/*
 * Names the two share dialog modes: web view, or direct native handoff.
 */
using UnityEngine;

namespace NativeDialogModes
{
	public enum eModes{
		WEBVIEW_DIALOG_MODE,				// WEBVIEW　のシェアダイアログ
		FAST_APP_SWITCH_SHARE_DIALOG		// 直接ネイティブ側にデータを渡すシェアダイアログ
	}
}
