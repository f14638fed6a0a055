// Stands in for the Facebook SDK for Unity: FBResult, the answer handed to a FacebookDelegate.
public class FBResult
{
	readonly string text;
	readonly string error;

	public FBResult(string text, string error)
	{
		this.text = text;
		this.error = error;
	}

	public string Text { get { return text; } }

	public string Error { get { return error; } }
}
