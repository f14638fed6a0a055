/*
 * Runs the kiosk: tapping opens one KioskWindow, straight away away from home or after any pending
 * tutorial at home. Effect icons stay hidden at home; away from home they show when KioskManager
 * reports a product, and they are always drawn one order above the facility.
 */
using UnityEngine;

public class KioskFacillity : FacilityBase
{
    private KioskWindow window;

    [SerializeField]
    private SpriteRenderer[] effectIcons;

    public override void Start()
    {
        base.Start();

        if (IngameController.IsHome)
        {
            SetActiveEffect(false);
        }
        else
        {
            // Away from home the icons show whether the kiosk has products to offer.
            SetActiveEffect(SingletonBehaviour<KioskManager>.Instance.ExistsProduct);
        }
    }
    public override void OnTap(bool isHome)
    {
        base.OnTap(isHome);

        // Away from home the window opens directly with no tutorial step; isHome is passed so the
        // window can tell the two cases apart.
        if (!isHome)
        {
            if (window == null)
            {
                window = SingletonBehaviour<UIManager>.Instance.PresentUI<KioskWindow>("KioskWindow");
                window.Initialize(isHome, Model);
            }
            return;
        }

        SingletonBehaviour<TutorialManager>.Instance.InsertSupplementTutorialBeforeTask(SupplementalTutorialModel.Categories.ActivateKiosk, () =>
        {
            if (window == null)
            {
                window = SingletonBehaviour<UIManager>.Instance.PresentUI<KioskWindow>("KioskWindow");
                window.Initialize(isHome, Model);
            }
        });
    }

    protected override void UpdateOrders()
    {
        base.UpdateOrders();

        foreach (SpriteRenderer icon in effectIcons)
        {
            // One above the facility's order keeps the icons drawn over the building sprite.
            icon.sortingOrder = OrderInLayer + 1;
        }
    }

    public void SetActiveEffect(bool isActive)
    {
        foreach (SpriteRenderer renderer in effectIcons)
        {
            renderer.enabled = isActive;
        }
    }
}
