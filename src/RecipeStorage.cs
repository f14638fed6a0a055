/// <summary>
/// Keeps one record per recipe unlocked by level, noting whether it has been made yet. Update and
/// CreateRecords add records marked as not made, UpdateRecord marks a recipe as made, and
/// IsNewRecipe is true only for a recipe whose record exists and is not yet made.
/// </summary>
public class RecipeStorage  : BaseStorage<RecipeStorage, RecipeRecord>
{
    public RecipeStorage()
    {
    }

    public override int GetVersion()
    {
        return 1;
    }

    public static void Update( int userLevel )
    {
        var recipes = MstItemRecipe.FindAllRecipeByRequiredLevel(userLevel);

        foreach( var recipe in recipes )
        {
            // Existing records are skipped, so a recipe already marked as made keeps that state.
            if( Exist(recipe.id) )     continue;

            var record = GetOrCreate( recipe.id );
            record.created = false;
        }
    }

    public static void CreateRecords( int beforeLevel, int afterLevel )
    {
        // Before 3 and after 5 calls Update(4) and then Update(5); when before is not below after,
        // nothing runs.
        for( int tempLevel = beforeLevel + 1; tempLevel <= afterLevel; ++tempLevel )
        {
            Update( tempLevel );
        }
    }

    public static void UpdateRecord( MstItemRecipe recipe )
    {
        var record = GetOrCreate( recipe.id );
        record.created = true;
    }

    public static bool IsNewRecipe( MstItemRecipe recipe )
    {
        // A recipe with no record is not new; the existence check also keeps GetOrCreate from
        // adding one here.
        if( Exist(recipe.id) == false )     return false;

        var record = GetOrCreate( recipe.id );
        return !record.created; 
    }
}
