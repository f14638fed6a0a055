// Stands in for BestHTTP: BestHTTP.HTTPRequestStates, where a request is. Finished means a response
// arrived (whatever its status code); Error, Aborted, ConnectionTimedOut and TimedOut end without one.
namespace BestHTTP
{
	public enum HTTPRequestStates
	{
		Initial,
		Processing,
		Finished,
		Error,
		Aborted,
		ConnectionTimedOut,
		TimedOut,
	}
}
