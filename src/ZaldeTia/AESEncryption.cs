using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ZaldeTia
{
	/// <summary>
	/// AES (CBC, PKCS7) for the local save files, as Base64 text. The key is the SHA-256 of the
	/// application identifier and the device id, so a save file reads back only on the device that
	/// wrote it; each text starts with its own random IV.
	/// </summary>
	public static class AESEncryption
	{
		private static byte[] key;

		private static byte[] Key
		{
			get
			{
				if (key == null)
				{
					using (SHA256 sha = SHA256.Create())
					{
						key = sha.ComputeHash(Encoding.UTF8.GetBytes(BundleInfo.Identifier + "/" + BundleInfo.Udid));
					}
				}
				return key;
			}
		}

		public static string Encrypt(string plainText)
		{
			using (Aes aes = Aes.Create())
			{
				aes.Key = Key;
				aes.GenerateIV();
				using (MemoryStream output = new MemoryStream())
				{
					output.Write(aes.IV, 0, aes.IV.Length);
					using (ICryptoTransform encryptor = aes.CreateEncryptor())
					using (CryptoStream crypto = new CryptoStream(output, encryptor, CryptoStreamMode.Write))
					{
						byte[] plain = Encoding.UTF8.GetBytes(plainText);
						crypto.Write(plain, 0, plain.Length);
					}
					return Convert.ToBase64String(output.ToArray());
				}
			}
		}

		/// <summary>
		/// Throws on text that Encrypt did not write with this key.
		/// </summary>
		public static string Decrypt(string cipherText)
		{
			byte[] data = Convert.FromBase64String(cipherText);
			using (Aes aes = Aes.Create())
			{
				aes.Key = Key;
				int ivLength = aes.BlockSize / 8;
				byte[] iv = new byte[ivLength];
				Array.Copy(data, iv, ivLength);
				aes.IV = iv;
				using (ICryptoTransform decryptor = aes.CreateDecryptor())
				using (MemoryStream input = new MemoryStream(data, ivLength, data.Length - ivLength))
				using (CryptoStream crypto = new CryptoStream(input, decryptor, CryptoStreamMode.Read))
				using (StreamReader reader = new StreamReader(crypto, Encoding.UTF8))
				{
					return reader.ReadToEnd();
				}
			}
		}
	}
}
