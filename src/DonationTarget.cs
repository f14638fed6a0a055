/*
 * One row in the recipient list. Initialize fills in the name, gender icon and avatar thumbnail
 * from an UnbestowedModel, and OnDonation hands that same model to whoever set OnSelect.
 */
using UnityEngine;
using System;

/// <summary>
/// 贈与画面でのリストに表示される、贈与対象キャラクター情報。
/// </summary>
public class DonationTarget : MonoBehaviour
{
    UnbestowedModel unbestowed;

    /// <summary>キャラクターサムネイルを配置する親</summary>
    [SerializeField]
    GameObject thumbnailObj;

    [SerializeField]
    UILabel nameLabel;

    [SerializeField]
    GameObject maleIcon;
    [SerializeField]
    GameObject femaleIcon;

    /// <summary>キャラクター選択時に呼ばれるコールバック。</summary>
    public Action<UnbestowedModel> OnSelect;

    /// <summary>
    /// UI初期化
    /// </summary>
    /// <param name="model"></param>
    public void Initialize(UnbestowedModel model)
    {
        unbestowed = model;
        this.nameLabel.text = unbestowed.name;
        // Any gender other than Male shows the female icon.
        if (this.unbestowed.gender == AvatarModel.Gender.Male)
        {
            this.maleIcon.SetActive(true);
            this.femaleIcon.SetActive(false);
        }
        else
        {
            this.maleIcon.SetActive(false);
            this.femaleIcon.SetActive(true);
        }
        // UIモデル生成
        SingletonBehaviour<AvatarManager>.Instance.AcquireNGUIAvatar(unbestowed.thumbnail, thumbnailObj, 200, false, false);
    }

    /// <summary>
    /// 贈る
    /// </summary>
    public void OnDonation()
    {
        // Does nothing when no handler is attached.
        if (OnSelect != null)
            OnSelect(this.unbestowed);
    }
}
