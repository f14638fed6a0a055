/// <summary>
/// A confirm dialog whose message carries its own NGUI colour markup, so the label is tinted white
/// and the inline colours show as written.
/// </summary>
public class ColorMessageConfirmDialog : ConfirmDialog
{
	public static ColorMessageConfirmDialog Generate(string message, string okString, string cancelString = null)
	{
		ColorMessageConfirmDialog dialog = UIManager.Instance.PresentUI<ColorMessageConfirmDialog>("ColorMessageConfirmDialog");
		dialog.UpdateView(message, okString, cancelString, true);
		return dialog;
	}
}
