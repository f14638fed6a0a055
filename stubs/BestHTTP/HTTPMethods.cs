// Stands in for BestHTTP: BestHTTP.HTTPMethods, the method of a request (Get is 0).
namespace BestHTTP
{
	public enum HTTPMethods
	{
		Get,
		Head,
		Post,
		Put,
		Delete,
		Patch,
	}
}
