// Stands in for the Facebook SDK for Unity: Facebook.HttpMethod, the method of a Graph API call.
namespace Facebook
{
	public enum HttpMethod
	{
		GET,
		DELETE,
	}
}
