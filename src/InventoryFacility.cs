/*
 * Opens the UI named in the ui field when the facility is tapped at home, after any pending
 * inventory tutorial, and only while no such window is open.
 */
using UnityEngine;

public class InventoryFacility : RankUpFacilityBase
{
    private BaseUI window;

    [SerializeField]
    private string ui;

    public override void OnTap(bool isHome)
    {
        base.OnTap(isHome);
        if (!isHome)
        {
            return;
        }

        SingletonBehaviour<TutorialManager>.Instance.InsertSupplementTutorialBeforeTask(SupplementalTutorialModel.Categories.InventoryTap, () => {
            if (window == null)
            {
                // The window reference is kept, so further taps do nothing while this window still
                // exists.
                window = SingletonBehaviour<UIManager>.Instance.PresentUI(ui);
            }
        });
    }

    protected override void ChangeRank(int level)
    {
        base.ChangeRank(level);
    }
}
