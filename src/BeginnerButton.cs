/*
 * Beginner help button that hides itself above rank five. A click opens a confirmation dialog, and
 * the help URL opens only after that dialog closes with OK.
 */
using UnityEngine;

/// <summary>
/// 初心者用ボタン
/// </summary>
public class BeginnerButton : MonoBehaviour
{
    /// <summary>
    /// 表示するランク
    /// </summary>
    private const int showRankLevel = 5;

    /// <summary>
    /// 確認ダイアログ
    /// </summary>
    private ConfirmDialog confirm;

    /// <summary>
    /// OKが押された時にTrue
    /// </summary>
    private bool isOK;

    /// <summary>
    /// 初期化
    /// </summary>
    public void Initialize() {
        // Ranks 1 to 5 keep the button; rank 6 and above deactivates it.
        if (SingletonBehaviour<GameController>.Instance.User.RankLevel > showRankLevel) {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// ボタンが押された時のコールバック
    /// </summary>
    public void OnClick() {
        // Once a dialog has been generated, further clicks return here.
        if (confirm != null) {
            return;
        }
        isOK = false;
        confirm = ConfirmDialog.Generate(
            Localization.Get("BeginnerButton.Confirm.Message"),
            Localization.Get("BeginnerButton.Confirm.OK"),
            Localization.Get("BeginnerButton.Confirm.Cancel"));
        confirm.onOK = (c) => {
            isOK = true;
        };
        // The URL opens after the dialog disappears rather than inside onOK, so the flag set there
        // decides whether it opens.
        confirm.OnDisappeared = () => {
            if (isOK) {
                Application.OpenURL(OfficialSite.HelpURL);
            }
        };
    }
}
