/*
 * Shows a category heading by setting its label text.
 */
using UnityEngine;

public class PushNoticeSubtitle : MonoBehaviour
{
	[SerializeField]
	UILabel label;

	public void Initialize(string title)
	{
		label.text = title;
	}
}
