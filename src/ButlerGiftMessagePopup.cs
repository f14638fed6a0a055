/// <summary>
/// The butler's popup that tells of a present. It is a ButlerMessagePopup shown from its own prefab.
/// </summary>
public class ButlerGiftMessagePopup : ButlerMessagePopup
{
	public static ButlerGiftMessagePopup Generate(string message)
	{
		ButlerGiftMessagePopup popup = UIManager.Instance.PresentUI<ButlerGiftMessagePopup>("ButlerGiftMessagePopup");
		popup.Initialize(message);
		return popup;
	}
}
