/*
 * Opens a quit confirmation dialog and keeps its reference, so further calls do nothing while that
 * reference is non-null; pressing OK quits the application.
 */
using UnityEngine;

public class ApplicationExit {
	static ConfirmDialog dialog;

	public static void ConfirmExit()
	{
		if (dialog == null) {
			dialog = ConfirmDialog.Generate( Localization.Get("Exit.Message"), Localization.Get("Exit.OK"), Localization.Get("Exit.Cancel"), "ExitConfirmDialog", false);
			dialog.onOK = (ConfirmDialog c) => {
				Application.Quit();
			};
		}
	}
}
