/*
 * Shows one required ingredient as an icon plus an owned/required count, greying the icon and
 * tinting the count when the player holds fewer than the recipe needs; the sprite arrives later
 * through AssetManager.
 */
using UnityEngine;

/// <summary>
/// 作るための必要素材
/// </summary>
public class IngredientItem : MonoBehaviour
{
    [SerializeField]
    private UI2DSprite icon;

    [SerializeField]
    private UILabel numLabel;

    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="item"></param>
    /// <param name="indicateNum"></param>
    public void Initialize(ItemModel item, int indicateNum)
    {
        var str = string.Empty;

        // 引数で渡すとGCの対象になる
        this.icon.sprite2D = null;

        // アップデート
        this.UpdateView(item);

        // Example: amount 3 and indicateNum 5 give a gray icon and the text "[FF0000]3[-]/5"; an
        // equal or larger amount leaves the icon white and adds no opening tag.
        if (item.amount < indicateNum)
        {
            this.icon.color = Color.gray;
            str = "[FF0000]";
        }
        else
        {
            this.icon.color = Color.white;
        }

        // 素材名とレシートの表示
        numLabel.text = str + item.amount.ToString() + "[-]/" + indicateNum.ToString();
    }

    private void UpdateView(ItemModel item)
    {
        SingletonBehaviour<AssetManager>.Instance.Get<Sprite>(item.MstItem.imagePath, (sprite) =>
        {
            this.icon.sprite2D = sprite;
        });
    }

    /// <summary>
    /// icon のカラーを変更する
    /// </summary>
    /// <param name="color"></param>
    public void SetIconColor(Color color)
    {
        this.icon.color = color;
    }
}
