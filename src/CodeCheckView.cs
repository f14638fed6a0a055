/*
 * Shows the user's linking code: on open it requests the code and writes it into the label when it
 * arrives.
 */
using UnityEngine;

public class CodeCheckView : BaseUI {

    [SerializeField]
    private UILabel codeLabel;
    private string userCode;

    public override void Open(bool animation) {
        base.Open(animation);
        SettingModel.LinkingCode(code => {
            // Unity's overloaded null check skips the label write if this view was destroyed
            // before the callback ran.
            if (this != null) {
                codeLabel.text = code;
            }
        });
    }
}
