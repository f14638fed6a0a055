using System.Security.Cryptography;
using System.Text;

/// <summary>
/// MD5 digests as text.
/// </summary>
public static class MD5
{
	/// <summary>
	/// The MD5 of text's UTF-8 bytes as 32 lowercase hex digits.
	/// </summary>
	public static string Generate(string text)
	{
		using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
		{
			byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
			StringBuilder hex = new StringBuilder(hash.Length * 2);
			foreach (byte b in hash)
			{
				hex.Append(b.ToString("x2"));
			}
			return hex.ToString();
		}
	}
}
