/// <summary>
/// Holds one page of avatars together with the total count reported for it.
/// </summary>
public class PagerAvatarModel {
	public PagerAvatarModel.Page page;
	public AvatarModel[] avatars;

	public struct Page {
		public int total;
	}
}
