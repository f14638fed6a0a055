// Stands in for BestHTTP: the callbacks of a request, both run on the main thread.
namespace BestHTTP
{
	/// <summary>The request has ended; response is null unless its State is Finished.</summary>
	public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

	/// <summary>Bytes of the body received so far, of downloadLength (the Content-Length, or as much as
	/// has arrived when the length is not known).</summary>
	public delegate void OnDownloadProgressDelegate(HTTPRequest originalRequest, int downloaded, int downloadLength);
}
