/*
 * Takes a linking code from an input field, asks for confirmation, then authenticates with that
 * code added as request headers. Blank input only shows a notice. On success a dialog returns the
 * game to the title screen, a conflict shows the server's error text, and other errors go to the
 * game controller.
 */
using System;
using ZaldeTia;

public class ModelChangeCodeInputView : BaseUI
{
	[UnityEngine.SerializeField]
	UIInput codeInput;

	public override void Open (bool animation)
	{
		base.Open (animation);

	}

	public void OnDecideButton()
	{
		// Input made only of whitespace counts as blank, so no request is sent for it.
		if ( codeInput.value == string.Empty ||
		     codeInput.value.Trim().Length == 0 )
		{
			var confirmationDialog = ConfirmDialog.Generate(
				Localization.Get("ModelChangeCodeInputView.NoInput"),
				Localization.Get("ModelChangeCodeInputView.Confirm.OK"),
				null,
				null,
				false
			);

			confirmationDialog.onOK = c => {
				/* do nothing */
			};

			return;
		}

		var check = ColorMessageConfirmDialog.Generate(
			Localization.Get("ModelChangeCodeInputView.ModelChangeCheck"),
			Localization.Get("ModelChangeCodeInputView.ModelChangeCheck.OK"),
			Localization.Get("ModelChangeCodeInputView.ModelChangeCheck.Cancel")
        );

		check.onOK = c => {
			Link(check);
		};
	}

	void Link (ColorMessageConfirmDialog confirmationDialog)
	{
		// The UI stays locked for the authenticate round trip and is released only in
		// onComplete.
		SingletonBehaviour<UIManager>.Instance.Lock(
			UIManager.LockType.Normal
		);

		// Reads the field when the request is sent, so the code used is whatever the field holds
		// at that moment, not at confirmation.
		var onPreAuthenticate = new System.Action<ZaldeTia.HTTP>(http => {
			http.request.SetHeader("X-ACTION", "link-device");
			http.request.SetHeader("X-LINKING-CODE", this.codeInput.value);
		});

		var onServerError = new System.Action<ZaldeTia.HTTP>(http => {
			SingletonBehaviour<GameController>.Instance.OnServerError(http);
		});

		Net.HTTP.Authenticate(
			onSuccess: () => {
				var dialog = ConfirmDialog.Generate(
					Localization.Get("ModelChangeCodeInputView.ModelChange.Complete"),
					Localization.Get("ModelChangeCodeInputView.ModelChange.Complete.OK"), 
					null, 
					null, 
					false
				);

				dialog.onOK = c => {
					SceneController.Current.ReturnToTitle();
				};
			},
			onConflict: (error) => {
				// A conflict only shows a dialog; the return to the title screen happens only on
				// success.
				ConfirmDialog.Generate(
					error, 
					"OK",
					null,
					null,
					false
				);
			},
			onBeforeSend: onPreAuthenticate,
			onComplete: _ => {
				SingletonBehaviour<UIManager>.Instance.Unlock();
			},
			onError: onServerError
		);
	}
}
