/*
 * Enforces a character limit on a sibling UIInput at submit time. The label is clamped visually,
 * and submitting more than characterLimit characters opens a confirm dialog whose OK clears the
 * input.
 */
using UnityEngine;

[RequireComponent(typeof(UIInput))]
public class InputCharacterLimiter : MonoBehaviour
{
	[SerializeField]
	bool onAwakeSetSubmitEvent = true;

	[SerializeField] int characterLimit;

	UIInput input;

	void Awake()
	{
		this.input = this.gameObject.GetComponent<UIInput>();
		this.input.label.overflowMethod = UILabel.Overflow.ClampContent;

		if(onAwakeSetSubmitEvent) SetSubmitEvent();
	}

	public void OnSubmit()
	{
		Debug.Log("-------OnSubmit-------");

		// 上限に触れていたらダイアログを表示する
		// 入力値は戻す
		if(input.value.Length > characterLimit)
		{
			// A value exactly at the limit passes; only longer values open the dialog.
			ConfirmDialog dialog = OpenDialog();
			dialog.onOK = d =>
			{
				input.value = string.Empty;
			};
		}
	}

	ConfirmDialog OpenDialog()
	{
		ConfirmDialog dialog = ConfirmDialog.Generate(
			Localization.Format("InputCharacterLimiter.Message", characterLimit),
			Localization.Get("InputCharacterLimiter.OK")
		);
        return dialog;
	}

	void SetSubmitEvent()
	{
		EventDelegate kye = new EventDelegate(this, "OnSubmit");
		// Clearing removes any other submit handlers, so this becomes the input's only one.
		input.onSubmit.Clear();
		input.onSubmit.Add(kye);
	}
}
