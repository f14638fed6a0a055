/*
 * Remembers the end time of each business request by request id, so the caller can tell when a
 * request's end time has changed since it was recorded.
 */
using UnityEngine;

public class BusinessRecord : StorageRecord
{
	public const int VERSION = 1;
	public string endAt;
}

public class BusinessStorage : BaseStorage<BusinessStorage, BusinessRecord>
{
	public override int GetVersion() { return BusinessRecord.VERSION; }

	public static void Record(BusinessRequestModel request) {
		if (request == null || !request.id.HasValue)
			return;
		
		var record = GetOrCreate(request.id.Value);
		record.endAt = request.endAt.ToString();
	}

	public static bool IsUpdated(BusinessRequestModel request) {
		if (request == null || !request.id.HasValue)
			return false;
		
		// A request seen for the first time is recorded and reported as not updated.
		if (!Exist(request.id.Value)) {
			Record(request);
			return false;
		}

		var record = GetOrCreate(request.id.Value);
		GameTime endAt = GameTime.Parse(record.endAt);

		return endAt.CompareTo(request.endAt.Value) != 0;
	}

	public static void Update(BusinessModel businessModel) {
		// Clear without fully empties the in-memory store but leaves the file. Save is not called
		// here.
		Clear();
		foreach (var request in businessModel.businessRequests) {
			Record(request);
		}
		
		foreach (var request in businessModel.friendBusinessRequests) {
			Record(request);
		}
	}
}
