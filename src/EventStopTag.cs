/// <summary>
/// Yielded by EventBase.Flow (as EventStop) to stop the event's flow. Only its type is checked.
/// </summary>
public class EventStopTag
{
}
