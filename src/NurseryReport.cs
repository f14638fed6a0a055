/*
 * Wraps a collectible nursery report. Initialize spawns a product at the given point and routes
 * its tap to CollectReport. Collection locks the UI and calls the model's Receive, then unlocks
 * and shows a report window for the linked avatar, or a fixed butler popup when that avatar can no
 * longer be found. UpUserStatus is handed to the popup or set as the window's OnDisappeared, while
 * the product is destroyed and onCollect called immediately.
 */
using System;
using UnityEngine;

public class NurseryReport
{
    private NurseryReportModel model;
    private FacilityProduct facilityProduct;
    private System.Action<NurseryReport> onCollect;

    private WindowUI window;

    public NurseryReportModel Model
    {
        get
        {
            return model;
        }
    }

    public FacilityProduct Product
    {
        get
        {
            return facilityProduct;
        }
    }

    public void Initialize(
        NurseryReportModel model, 
        GameObject pos, 
        int orderInLayer, 
        Action<NurseryReport> onCollect)
    {
        this.model = model;
        this.onCollect = onCollect;
        facilityProduct = InstantiateProduct(pos);
        facilityProduct.InitializeTutorReport(orderInLayer, OnCollect);
    }

    public void CollectReport()
    {
        // An open window blocks a second collection.
        if (window != null)
        {
            return;
        }

        SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Normal);
        model.Receive(() =>
        {
            SingletonBehaviour<UIManager>.Instance.Unlock();

            // 紐付いていたアバターが居ないかもしれない
            var nurseryAvatar = FindNurseryAvatar(model.avatarId);
            if (nurseryAvatar == null)
            {
                // The popup gets UpUserStatus as its callback, so the rewards still apply when the
                // avatar is gone.
                window = ButlerMessagePopup.Generate("既に一族から去っているようです", UpUserStatus, "隠居や嫁ぐ前に通知表を受け取らないと\n通知表がなくなってしまうので注意しましょう");
            }
            else {
                window = SingletonBehaviour<UIManager>.Instance.PresentUI<NurseryReportWindow>("NurseryReportWindow");
                (window as NurseryReportWindow).Initialize(model, nurseryAvatar);
                window.OnDisappeared = UpUserStatus;
            }


            UnityEngine.Object.Destroy(facilityProduct.gameObject);
            onCollect(this);

        });
    }

    private FacilityProduct InstantiateProduct(GameObject pos)
    {
        if (pos == null)
        {
            return null;
        }

        var prefab = SingletonBehaviour<SharedPrefab>.Instance.Find("FacilityProduct");
        GameObject obj = Util.InstantiateTo(pos, prefab);

        FacilityProduct product = obj.GetComponent<FacilityProduct>();
        return product;
    }

    private void OnCollect(FacilityProduct product)
    {
        CollectReport();
    }

    //ステータスの加算
    private void UpUserStatus()
    {
        IngameController.Instance.IncreaseRankPoint(this.model.RankPoint, Vector3.zero, IconLauncher.IconType.Homing);
        // Exp granted is base plus bonus; for example, 40 + 10 gives 50.
        IngameController.Instance.IncreaseExp(this.model.expPoint + this.model.bonusExpPoint, Vector3.zero, IconLauncher.IconType.Homing);
    }

    /// <summary>
    /// Looks in the unworkable list first, then falls back to the regular lookup; returns null when
    /// neither knows the id.
    /// </summary>
    private AvatarModel FindNurseryAvatar(int avatarId) {
        var avatar = SingletonBehaviour<AvatarManager>.Instance.FindModelByIDFromUnworkable(avatarId);
        if (avatar == null) {
            // もし追放/隠居した子供だとUnworkableなのでそっちからも探して帰す
            avatar = SingletonBehaviour<AvatarManager>.Instance.FindModelByID(avatarId);
        }
        return avatar;
    }
}
