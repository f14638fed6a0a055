/// <summary>
/// Holds the rank level and items required for an untapped land entry. Each RequiredItem looks up
/// its MstItem by id on first access and caches it, retrying while the lookup returns null.
/// </summary>
public class MstUntappedLandSetting
{
	public static readonly int obtainRankPoint = 10;
	
	public int requiredRankLevel;
	
	public RequiredItem[] requiredItems;


	public class RequiredItem
	{
		public int mstItemId;
		
		public int amount;
		
		private MstItem mstItem;


		public MstItem MstItem
		{
			get {
				if (mstItem == null) {
					mstItem = MstItem.FindByID(mstItemId);
				}
				return mstItem;
			}
		}
	}
}
