/*
 * Fills the hover detail popup for a recipe. It rebuilds the ingredient rows from IngredientItem
 * prefabs and shows the stock of the produced item or costume, the completion time for the given
 * avatar, and the required skill, coloured by whether the workers meet it. BackgroundWidth and
 * BackgroundHeight expose the popup's background size.
 */
using UnityEngine;

/// <summary>
/// アイテム選択ダイアログ内のマウスオーバー詳細ポップアップ
/// </summary>
public class ProduceDetailUI : MonoBehaviour
{
    /// <summary>
    /// 必要素材を並べるgrid
    /// </summary>
    [SerializeField]
    private UIGrid detailGrid;

    /// <summary>
    /// 作物名を書いてあるラベル
    /// </summary>
    [SerializeField]
    private UILabel detailItemLabel;

    /// <summary>
    /// 消費時間を書いてあるラベル
    /// </summary>
    [SerializeField]
    private UILabel detailDurationLabel;

    /// <summary>
    /// 必要スキルを書いてあるラベル
    /// </summary>
    [SerializeField]
    private UILabel detailSkillLabel;

    /// <summary>
    /// 消費材料の在庫量を書いてあるラベル
    /// </summary>
    [SerializeField]
    private UILabel detailInventoryItemAmountLabel;

    [SerializeField]
    private Prefab ingredientItemPrefab;

    /// <summary>
    /// ツールチップの背景
    /// </summary>
    [SerializeField]
    private UISprite background;

    /// <summary>
    /// 背景の横幅
    /// </summary>
    public float BackgroundWidth
    { 
        // Returns -1 when no background is assigned.
        get { return (background != null) ? background.width : -1.0f; }
    }

    /// <summary>
    /// 背景の縦幅
    /// </summary>
    public float BackgroundHeight
    {
        get { return (background != null) ? background.height : -1.0f; }
    }

    /// <summary>
    /// 詳細UIの初期化
    /// </summary>
    /// <param name="recipe">レシピ情報</param>
    /// <param name="avatar">アバター情報（スキル表示用に使われる）</param>
	public void Initialize(MstItemRecipe recipe, AvatarModel avatar)
    {
        // Reposition 前に消しておかないと parent がついてるので消すのに時間がかかる
        MstItemRecipeIngredient[] mstItemRecipe = recipe.ingredients;

        int recipeMstItemRecipe = mstItemRecipe.Length;

        // Old rows are removed before new ones are added, so the grid repositions only the current
        // ingredients.
        Util.DeleteAllChildren(detailGrid.transform);

        for (int i = 0; i < recipeMstItemRecipe; i++)
        {
            var detailIngredientItemObj = Util.InstantiateTo(detailGrid.gameObject, this.ingredientItemPrefab);
            var detailIngredientItem = detailIngredientItemObj.GetComponent<IngredientItem>();
            var item = SingletonBehaviour<GameController>.Instance.Items.FindByMstID(mstItemRecipe[i].mstItemId);
            // Each row compares the player's stock of that ingredient with the amount the recipe
            // needs.
            detailIngredientItem.Initialize(item, mstItemRecipe[i].amount);
        }
        detailGrid.Reposition();

        // A recipe that is neither an item nor a costume leaves the stock at 0 and the name empty.
        int amount = 0;
        string itemName = string.Empty;
        if (recipe.IsItemType)
        {
            ItemModel i = SingletonBehaviour<GameController>.Instance.Items.FindByMstID(recipe.MstItem.id);
            amount = i.amount;
            itemName = recipe.MstItem.name;
        }
        else if (recipe.IsCostumeType)
        {
            var costume = SingletonBehaviour<GameController>.Instance.CostumeInventory;
            // Costumes are counted as inventory entries with a matching master id, one entry per
            // owned costume.
            amount = costume.FindAll(c => c.mstCostumeId == recipe.MstCostume.id).Count;
            itemName = recipe.MstCostume.name;
        }
        detailInventoryItemAmountLabel.text = amount.ToString();

        // 作物名表示
        this.detailItemLabel.text = itemName;

        // 作物に要する時間表示
        int sec = (int) recipe.CompleteSeconds(avatar);
        // The completion time depends on the avatar and is truncated to whole seconds before
        // formatting.
        this.detailDurationLabel.text = GameTimeHelper.GetTimeText(sec, false);

        // レシピの Skill 表示。「Skill名」「Star」「Level」と未記述(None)条件
        string skillName = Skill.GetName(recipe.skillType.Value);
        // A required level of 0 replaces the skill name with the localized None label, while the
        // level text is still appended.
        if (recipe.RequiredSkillLevel == 0) { skillName = Localization.Get("SkillName.None"); }
        string skillStarsAndLevel = Skill.GetSkillLevelText(recipe.RequiredSkillLevel);
        this.detailSkillLabel.text = skillName + " " + skillStarsAndLevel;

        // スキルを満たしているか
        if (recipe.isSkillOk(SingletonBehaviour<AvatarManager>.Instance.Workers))
        {
            // Black when the workers meet the skill requirement, red otherwise.
            this.detailSkillLabel.color = Color.black;
        }
        else
        {
            this.detailSkillLabel.color = Color.red;
        }
    }
}
