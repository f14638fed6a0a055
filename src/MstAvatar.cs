/// <summary>
/// アバターのマスタ定義
/// Only the npc marking is read on the client: an avatar's npc field holds NPCAvatar, and
/// MstAvatar.Npc.YES is the mark of an ordinary family avatar (NPCAvatar.Other), the only kind
/// whose hidden abilities can be clarified. Butlers, maids and teachers carry their own NPCAvatar
/// value.
/// </summary>
public class MstAvatar
{
	public static class Npc
	{
		public const NPCAvatar YES = NPCAvatar.Other;
	}
}
