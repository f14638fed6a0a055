/*
 * Shows one recipient's avatar and lets the player pick owned costumes to give away, adding up
 * rank points from their rarities. ReceiveSetting must run first to store the recipient and the
 * Donation list. Open then sets up the slots and requests the costume index; its callback filters
 * and groups the costumes and loads one thumbnail per colour group into colorCostumeSprites. The
 * slots report back through SlotSetCheck, which rebuilds selectCostumes and the point total and
 * turns the give button on or off. Confirming deletes the chosen costumes on the recipient, drops
 * them from the inventory and the recipient from the Donation list, then closes the screen and
 * awards the points.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;


/// <summary>
/// 贈与・服選択シーン
/// </summary>
public class DonationSelectView : BaseUI
{
    [SerializeField]
    GameObject uiAvatarPos;
    [SerializeField]
    UILabel avatarNameLabel;
    [SerializeField]
    GameObject maleIcon;
    [SerializeField]
    GameObject femaleIcon;
    [SerializeField]
    UILabel pointNumLabel;
    [SerializeField]
    UIButton donationButton;
    [SerializeField]
    List<CostumeSelectSlot> costumeSlot;
    [SerializeField]
    GameObject loadingIcon;
    [SerializeField]
    GameObject costumeLoadingPos;
    [SerializeField]
    GameObject slotObj;
    [SerializeField]
    GameObject rankPointObj;
    [SerializeField]
    GameObject notingObj;
    /// <summary>
    /// Recipient set by ReceiveSetting; its gender filters the costume list, and it is removed from
    /// fieldDonation after a gift.
    /// </summary>
    UnbestowedModel unbestowed;
    Donation fieldDonation;
    /// <summary>
    /// One inner list per group returned by AssortmentCostumeColor; only the first entry of each
    /// group gets a thumbnail loaded.
    /// </summary>
    List<List<CostumeModel>> costumeList = new List<List<CostumeModel>>();
    /// <summary>
    /// Rebuilt from the non-empty slots on every SlotSetCheck; these are the costumes deleted on
    /// confirm.
    /// </summary>
    List<CostumeModel> selectCostumes = new List<CostumeModel>();
    /// <summary>
    /// Sum of RarityPointCalculation over selectCostumes; it is also shown in the confirm dialog
    /// and awarded after the gift.
    /// </summary>
    int rankPoint;
    Dictionary<CostumeModel, Sprite> colorCostumeSprites = new Dictionary<CostumeModel, Sprite>();
    /// <summary>
    /// False from ReceiveSetting until every group's load callback has run, or set at once when no
    /// costume qualifies.
    /// </summary>
    bool costumeLoadFinishFlg = false;


    public List<List<CostumeModel>> CostumeList { get { return this.costumeList; } }
    public List<CostumeModel> SelectCostumes { get { return this.selectCostumes; } }
    public bool CostumeLoadFinishFlg { get { return this.costumeLoadFinishFlg; } }


    public Sprite GetColorCostume(CostumeModel model)
    {
        // The dictionary indexer throws for a model with no loaded sprite, so only a group's first
        // model whose thumbnail arrived can be looked up here.
        return this.colorCostumeSprites[model];
    }


    // ========================= //
    // ↓初期化
    // ========================= //
    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="model"></param>
    /// <param name="donation"></param>
    public void ReceiveSetting(UnbestowedModel model, Donation donation)
    {
        this.unbestowed = model;
        this.fieldDonation = donation;

        // Both positions show a spinner, one until the avatar is ready and one until the costume
        // list arrives.
        SingletonBehaviour<UIManager>.Instance.CopyLoadingIconTo(loadingIcon, 100);
        SingletonBehaviour<UIManager>.Instance.CopyLoadingIconTo(costumeLoadingPos, 100);
        
        // UIモデル生成
        NGUIAvatarControl ac = SingletonBehaviour<AvatarManager>.Instance.AcquireNGUIAvatar(unbestowed.thumbnail, uiAvatarPos, 0, false, false);
        // Clears the avatar spinner only once the avatar reports ready.
        ac.onReady = () =>
        {
            // ローディングアイコン削除
            Util.DeleteAllChildren(loadingIcon.transform);
        };

        // アバター名・性別
        avatarNameLabel.text = unbestowed.name;
        if (this.unbestowed.gender == AvatarModel.Gender.Male)
        {
            this.maleIcon.SetActive(true);
            this.femaleIcon.SetActive(false);
        }
        else
        {
            this.maleIcon.SetActive(false);
            this.femaleIcon.SetActive(true);
        }

        // 集めた数
        pointNumLabel.text = "0";

        // Slots and the point total stay hidden until the costume query chooses between them and
        // the empty message.
        this.costumeLoadFinishFlg = false;
        ActiveFalseLeftContents();
    }

    public override void Open(bool animation = true)
    {
        base.Open(animation);

        // Starts disabled; only SlotSetCheck turns it on, once the point total is positive.
        this.donationButton.isEnabled = false;

        foreach (var slot in this.costumeSlot)
        {
            // Each slot gets this view so it can read CostumeList and the sprites and report
            // changes through SlotSetCheck.
            slot.Initialize(this);
        }

        // 所持服取得
        ReceptionPossessionClothes();
    }


    /// <summary>
    /// 受け取る服の種類操作
    /// </summary>
    void ReceptionPossessionClothes()
    {
        CostumeModel.Index(costumes =>
        {
            // avatarIdがnull, gender一致、rarity0以外だけの配列
            var selectList = new List<CostumeModel>(costumes);
            // Drops costumes already tied to an avatar (avatarId has a value), costumes of the
            // other gender, and rarity 0 ones.
            selectList.RemoveAll(c => c.avatarId.HasValue || c.MstCostume.gender != this.unbestowed.gender || c.MstCostume.rarity == 0);

            // ローディングアイコン削除
            Util.DeleteAllChildren(this.costumeLoadingPos.transform);

            // null
            if (selectList.Count == 0)
            {
                ActiveSetCostumeNothing();
                // Marks loading done even though nothing was loaded, so anything waiting on the
                // flag sees completion.
                this.costumeLoadFinishFlg = true;
                return;
            }


            // 所持服選択ウィンドウ
            this.costumeList = CostumeModel.AssortmentCostumeColor(selectList.ToArray());
            ActiveSetCostumePossession();


            // 所持の服取得
            int count = 0;
            // Each group's callback increments count, and the flag flips when count reaches the
            // number of groups; e.g. with 4 groups it flips after the fourth callback, in whatever
            // order they arrive.
            foreach (var cl in costumeList)
            {
                // NGUI
                CostumeLoad(cl[0], () => {
                    count++;
                    if (count >= costumeList.Count)
                    {
                        this.costumeLoadFinishFlg = true;
                    }
                });
            }
        });
    }


    /// <summary>
    /// NGUI服ロード
    /// </summary>
    /// <param name="model"></param>
    /// <param name="onSuccess"></param>
    void CostumeLoad(CostumeModel model, Action onSuccess = null)
    {
        SingletonBehaviour<AssetManager>.Instance.Get<Sprite>(model.ThumbnailPath(true), sp =>
        {
            // A missing sprite still calls onSuccess so the completion count in
            // ReceptionPossessionClothes reaches its total; the model just gets no entry.
            if (sp == null)
            {
                Debug.LogWarning("Sprite Null Err: " + model.ThumbnailPath(true));
                if (onSuccess != null)
                    onSuccess();
                return;
            }
            if (!colorCostumeSprites.ContainsKey(model))
                colorCostumeSprites.Add(model, sp);
            // Whichever branch ran, the entry ends up holding the newest sprite for this model.
            colorCostumeSprites[model] = sp;
            if (onSuccess != null)
                onSuccess();
        });
    }
    // ========================= //
    // ↑初期化
    // ========================= //

    // ========================= //
    // ↓選択操作
    // ========================= //
    /// <summary>
    /// スロットを走査して空白かを調べ、空白じゃない場合はリストに追加する
    /// </summary>
    public void SlotSetCheck()
    {
        // Starts from empty on each call, so the list and the total always mirror what the slots
        // currently hold.
        this.selectCostumes.Clear();
        this.rankPoint = 0;

        foreach (var slot in this.costumeSlot)
        {
            // 空白か
            if (slot.Costume == null) continue;

            // セットした服をリストに追加する
            this.selectCostumes.Add(slot.Costume);

            // 合計ランクポイント
            this.rankPoint+= RarityPointCalculation(slot.Costume.MstCostume.rarity);
        }

        // e.g. an N slot and an SR slot give 3 + 10 = 13; empty slots add nothing.
        this.pointNumLabel.text = this.rankPoint.ToString();

        // 送るボタンの確認
        if (this.rankPoint <= 0)
        {
            // Also covers a selection made only of rarities the point table does not list, which
            // score 0.
            this.donationButton.isEnabled = false;
        }
        else
        {
            this.donationButton.isEnabled = true;
        }
    }
    // ========================= //
    // ↑選択操作
    // ========================= //

    // ========================= //
    // ↓ボタン操作
    // ========================= //
    public void OnBackButton()
    {
        // Nothing happens when the view has no navigation.
        if (this.navigation != null)
            this.navigation.Back(true);
    }


    public void OnDonationButton()
    {
        // 確認ウィンドウ
        GiftCostumeDialog dialog = GiftCostumeDialog.GenerateDialog("贈る服は失いますがよろしいですか？", "はい", "いいえ", this.rankPoint, this.selectCostumes);
        // Only the OK answer is wired; declining leaves the selection as it was.
        dialog.onOK = OnOK;

    }

    void OnOK(ConfirmDialog confirm)
    {
        // Mst().id　リスク
        List<int> copyList = new List<int>();
        foreach (var item in this.selectCostumes)
        {
            // The delete request takes ids as int, so each costume id is cast.
            copyList.Add((int)item.id);
        }

        // Local state changes only in Delete's completion callback, where inventory and the
        // Donation array are updated before the screen closes and the points are awarded.
        this.unbestowed.Delete(copyList.ToArray(), () => {
            

            // ゲームコントローラーの情報書き換え
            foreach (var costume in this.selectCostumes)
            {
                SingletonBehaviour<GameController>.Instance.CostumeInventory.Remove(costume);
            }
            
            // 未贈与一覧から将来削除予定のモデルを削除してからセッティングしなおす
            List<UnbestowedModel> unList = new List<UnbestowedModel>(this.fieldDonation.UnbestowedModel);
            // The Donation array is replaced with a copy that lacks this recipient, so its list no
            // longer offers them.
            unList.Remove(this.unbestowed);
            this.fieldDonation.UnbestowedModel = unList.ToArray();
            // 画面遷移
            this.navigation.BaseUI.Close();

            // ランクポイントUP
            IngameController.Instance.IncreaseRankPoint(this.rankPoint, Vector3.zero, IconLauncher.IconType.Homing);
        });
        // Runs right after the request is issued, not inside the completion callback.
        confirm.enabled = false;
    }
    // ========================= //
    // ↑ボタン操作
    // ========================= //

    // ========================= //
    // ↓active操作
    // ========================= //
    /// <summary>
    /// スロット・合計ポイント非表示配置・nothingObj表示配置
    /// </summary>
    void ActiveSetCostumeNothing()
    {
        slotObj.SetActive(false);
        rankPointObj.SetActive(false);
        notingObj.SetActive(true);
    }


    /// <summary>
    /// スロット・合計ポイント表示配置・nothingObj非表示配置。
    /// </summary>
    void ActiveSetCostumePossession()
    {
        slotObj.SetActive(true);
        rankPointObj.SetActive(true);
        notingObj.SetActive(false);
    }


    /// <summary>
    /// スロット、合計ポイント非表示配置。nothingObj表示配置。
    /// </summary>
    void ActiveFalseLeftContents()
    {
        // Same visibility as ActiveSetCostumeNothing; used as the starting state before the
        // costume query returns.
        slotObj.SetActive(false);
        rankPointObj.SetActive(false);
        notingObj.SetActive(true);
    }


    /// <summary>
    /// Maps a rarity value to rank points: N 3, R 5, SR 10, SSR 15, and the UGN_ variants 6, 10,
    /// 20, 30, with 40 for UGN_LR; any other value, including rarity 0, scores 0.
    /// </summary>
    int RarityPointCalculation(int rarity)
    {
        int point = 0;

        switch (rarity)
        {
            case (int)CostumeModel.Rarity.N:
                point = 3;
                break;

            case (int)CostumeModel.Rarity.R:
                point = 5;
                
                break;

            case (int)CostumeModel.Rarity.SR:
                point = 10;
                
                break;

            case (int)CostumeModel.Rarity.SSR:
                point = 15;
                
                break;

            case (int)CostumeModel.Rarity.UGN_N:
                point = 6;
                
                break;


            case (int)CostumeModel.Rarity.UGN_R:
                point = 10;
                
                break;

            case (int)CostumeModel.Rarity.UGN_SR:
                point = 20;
                
                break;

            case (int)CostumeModel.Rarity.UGN_SSR:
                point = 30;
                
                break;

            case (int)CostumeModel.Rarity.UGN_LR:
                point = 40;
                
                break;


            default:
                point = 0;
                
                break;
        }

        return point;
    }
    // ========================= //
    // ↑active操作
    // ========================= //


}
