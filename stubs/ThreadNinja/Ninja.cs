// Stands in for Thread Ninja: CielaSpike.Ninja, the markers a Thread Ninja coroutine yields to change
// threads. In this stand-in the whole coroutine runs on the frame loop, so a marker changes nothing.
namespace CielaSpike
{
	public static class Ninja
	{
		/// <summary>Yielded to go on on the main thread.</summary>
		public static readonly object JumpToUnity = new object();
	}
}
