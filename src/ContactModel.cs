/*
 * Fetches the contact resource from /api/contacts and passes the parsed ContactModel to the
 * optional callback, if one is given.
 */
using System;

public class ContactModel : BaseModel
{
	public string code = null;

	private static readonly string ResourcePath = "/api/contacts";

	public static void Get(Action<ContactModel> onSuccess = null)
	{
		Action<ContactModel> onGet = (ContactModel model) => {
			if (onSuccess != null) onSuccess.Invoke(model);
		};

		Net.HTTP.GetAndParse(ResourcePath, null, onGet);
	}
}
