/*
 * Stores the game time at which each balloon's refresh was last shown, keyed by balloon id, and
 * asks for a refresh to be shown when the balloon was created after that time.
 */
using UnityEngine;

public class BalloonRecord : StorageRecord
{
	public const int VERSION = 1;

	public string showedRefreshAt;
}

public class BalloonStorage : BaseStorage<BalloonStorage, BalloonRecord>
{
	public override int GetVersion() { return BalloonRecord.VERSION; }
	
	public static void Record(int balloonId) {
		var record       = GetOrCreate(balloonId);
		record.showedRefreshAt = GameTime.Now.ToString();
	}

	public static bool ShouldShowRefreshing(BalloonModel balloon) {
		// Checking Exist first keeps GetOrCreate from adding an empty record; a balloon with no
		// record should show.
		if (!Exist(balloon.id.Value)) {
			return true;
		}

		var record = GetOrCreate(balloon.id.Value);
		return GameTime.Parse(record.showedRefreshAt) < balloon.createdAt;
	}
}
