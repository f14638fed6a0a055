/// <summary>
/// 結婚補助アイテムのマスタ
/// Named only as the Item alias in UseAvatarPowerUpItem.cs; no member is read on the client.
/// </summary>
public class MstMarriageAidItem
{
}
