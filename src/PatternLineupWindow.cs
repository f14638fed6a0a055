/*
 * Window that hosts the pattern lineup view. It creates and initializes the view only once.
 * Closing the window also closes any open costume detail popup.
 */
using UnityEngine;

public class PatternLineupWindow : WindowUI
{
    private PatternLineupView patternLineupView;

    public void Initialize(SlotMachineModel model)
    {
        if(patternLineupView == null) {
            patternLineupView = SingletonBehaviour<UIManager>.Instance.GenerateUI<PatternLineupView>("PatternLineupView");
            patternLineupView.Initialize(model);
            SetRootUI(patternLineupView);
        }
    }

    public override void Close(bool animation)
    {
        base.Close(animation);
        if (patternLineupView != null)
        {
            patternLineupView.CloseCostumeDetail();
        }
    }
}
