using UnityEngine;

/// <summary>
/// Shows the item's stock and the avatar's workload. Initialize must run before UpdateCount,
/// because both fields start unset.
/// </summary>
public class ItemChooseRemainNumber : MonoBehaviour
{
    /// <summary>
    /// 渡されたアバターのdepth値
    /// </summary>
    [SerializeField]
    private int avatarDepth;

    /// <summary>
    /// アバターのGameObject
    /// </summary>
    [SerializeField]
    private GameObject NGUIAvatar;

    /// <summary>
    /// 作業員の数表示
    /// </summary>
    [SerializeField]
    private UILabel avatarCountLabel;

    /// <summary>
    /// 残数表示
    /// </summary>
    [SerializeField]
    private UILabel remainNumberLabel;

    /// <summary>
    /// アバター
    /// </summary>
    private AvatarModel avatar;

    /// <summary>
    /// 対象アイテム
    /// </summary>
    private ItemModel item;

    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="item"></param>
    /// <param name="avatar"></param>
    public void Initialize(ItemModel item, AvatarModel avatar)
    {
        this.avatar = avatar;
        this.item = item;

        // avatar の作成
        AvatarManager awm = SingletonBehaviour<AvatarManager>.Instance;
        // This depth comes from the inspector, separate from the dialog's own avatar depth.
        NGUIAvatarControl control = awm.AcquireNGUIAvatar(avatar, NGUIAvatar, avatarDepth);
        control.AnimationSync(avatar); // 移動中状態を一致させるのに同期しておく

        UpdateCount();
    }

    /// <summary>
    /// 残数の更新
    /// </summary>
    public void UpdateCount()
    {
        // 残り数の計算とテキスト反映
        this.remainNumberLabel.text = this.item.amount.ToString();

        int physicalPoint = avatar.AvailableWorkload();

        // The label shows the avatar's available workload, not a count of workers.
        this.avatarCountLabel.text = physicalPoint.ToString();
    }  
}
