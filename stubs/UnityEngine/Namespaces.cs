// Stands in for the Unity engine: UnityEngine.SocialPlatforms and UnityEngine.Networking, which two files of
// the program import without using anything from them; one type each keeps the namespaces in being.
namespace UnityEngine.SocialPlatforms
{
	public enum TimeScope
	{
		Today = 0,
		Week = 1,
		AllTime = 2
	}
}

namespace UnityEngine.Networking
{
	public enum QosType
	{
		Reliable = 0,
		Unreliable = 1
	}
}
