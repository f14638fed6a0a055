/// <summary>
/// Stores one record per user id holding a level and the roulette badge state. Update calls
/// UpdateLevelRecord only for a user with no stored record. ShowRoulette copies the current
/// roulette's end time and marks it shown. IsRouletteShine is true until that has happened, or once
/// the stored end time has passed.
/// </summary>
public class UserRecord : StorageRecord
{
    public const int VERSION = 1;
    public int userLevel;
    public bool rouletteShowFlag;
    public string rouletteEndAt;
}

public class UserStorage : BaseStorage<UserStorage, UserRecord>
{
    public UserStorage()
    {
    }

    public override int GetVersion()
    {
        return 1;
    }

    public static void Update( UserModel user )
    {
        Cleanup( new int[] { user.id.Value} );
        // The empty branch leaves an existing record alone.
        if (Exist(user.id.Value))
        {
        }
        else
        {
            user.UpdateLevelRecord();
        }
    }

    public static void ShowRoulette( UserModel user )
    {
        var opr = Opr.Instance.roulette;
        // With no roulette from Opr, nothing is recorded and the badge state stays as it was.
        if( opr != null )
        {
            var record = GetOrCreate( user.id.Value );
            record.rouletteEndAt = opr.endAt.ToString();
            record.rouletteShowFlag = true;
        }
    }

    public static bool IsRouletteShine( UserModel user )
    {
        // GetOrCreate adds a record if none exists; a new record has no end time, so the result is
        // true.
        var record = GetOrCreate( user.id.Value );
        if( record.rouletteEndAt == null )      return true;

        
        // The badge shines again once the stored end time is past, even when the flag is set.
        return GameTime.Parse(record.rouletteEndAt) < GameTime.Now || record.rouletteShowFlag == false;
    }
   
}
