/*
 * Shows either a plain text label or a rank-category name in a friend list row, and each
 * ReceiveSettings overload switches on one of the two and hides the other.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// フレンドリストでインベントリ表示（つぐとも＞つぐとも以上＞つぐとも大以上的な表示 or フレンド表示)
/// </summary>
public class FriendInventoryItem : MonoBehaviour
{
    [SerializeField]
    private UILabel label;

    [SerializeField]
    private GameObject rankContents;

    [SerializeField]
    private UILabel rankLabel;
    
    public void ReceiveSettings(string text = "")
    {
        label.gameObject.SetActive(true);
        rankContents.SetActive(false);

        // The default empty text still switches the label on but keeps its current text.
        if (text != string.Empty)
        {
            label.text = text;
        }
    }

    public void ReceiveSettings(RankCategory category)
    {
        label.gameObject.SetActive(false);
        rankContents.SetActive(true);

        rankLabel.text = MstRank.GetCategoryName(category);
    }
}
