/*
 * Holds inspector-assigned references for an avatar entry: an NGUI avatar position object, name,
 * user and generation labels, and male and female icons.
 */
using UnityEngine;

public class AvatarElement : MonoBehaviour {
	[SerializeField] private GameObject nguiAvatarPostion;
	[SerializeField] private UILabel avatarName;
	[SerializeField] private UILabel userName;
	[SerializeField] private UILabel generationText;
	[SerializeField] private GameObject maleIcon;
	[SerializeField] private GameObject femaleIcon;
}
