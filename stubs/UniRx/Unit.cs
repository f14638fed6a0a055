// Stands in for UniRx: UniRx.Unit, the value of a sequence whose values carry nothing.
namespace UniRx
{
	public struct Unit
	{
		public static readonly Unit Default = new Unit();
	}
}
