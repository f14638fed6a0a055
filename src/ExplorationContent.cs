/*
 * One reward tile in the exploration window. It shows the recipe's item icon, greys it out and
 * shows a warning when the staff lack the skill, and labels the rarity. It then initializes the
 * InventoryItem component on the same object with the player's matching item.
 */
using UnityEngine;

public class ExplorationContent : MonoBehaviour 
{
    MstItemRecipe recipe;

    bool isSkillFul;


    [SerializeField]
    UI2DSprite icon;

    [SerializeField]
    GameObject skillPoor;

    [SerializeField]
    UILabel rareLabel;


    public MstItemRecipe Recipe { get { return this.recipe; } }
    public bool IsSkillFul { get { return this.isSkillFul; } }


    public void Initialize(MstItemRecipe recipe, bool isSkillFul) 
    {
        this.recipe = recipe;
        this.isSkillFul = isSkillFul;

        // 報酬アイテムアイコン
        SingletonBehaviour<AssetManager>.Instance.Get<Sprite>(recipe.MstItem.imagePath, sprite =>
        {
            icon.sprite2D = sprite;
        });

        // スキル不足
        if (!this.isSkillFul)
        {
            this.icon.color = Color.gray;
        }
        this.skillPoor.SetActive(!isSkillFul);

        // レア度
        SetRareLabel();

        // ItemModelおよびInventoryItemコンポーネントの初期化
        ItemModel model = SingletonBehaviour<GameController>.Instance.Items.FindByMstID(recipe.MstItem.id);
        // Expects an InventoryItem component on this same GameObject.
        InventoryItem item = gameObject.GetComponent<InventoryItem>();
        item.Initialize(model);
    }

    /// <summary>
    /// レア度
    /// </summary>
    void SetRareLabel()
    {
        // The rarity label is driven by the recipe's required skill level; e.g. 3 shows "レア3",
        // while 0 hides the label.
        int rareLevel = recipe.RequiredSkillLevel;

        // Rare無し
        if (rareLevel == 0)
        {
            this.rareLabel.gameObject.SetActive(false);
        }
        // 有る
        else
        {
            this.rareLabel.gameObject.SetActive(true);
            this.rareLabel.text = string.Format("レア{0}", rareLevel);
        }
    }
}
