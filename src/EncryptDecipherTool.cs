using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// The game's request cipher: AES (CBC, PKCS7) with a fixed key and IV, carried as Base64.
/// </summary>
public static class EncryptDecipherTool
{
	const string kKey = "bwdt_api_key_016";
	const string kIV = "bwdt_api_iv_0016";

	static Aes Create()
	{
		Aes aes = Aes.Create();
		aes.Key = Encoding.ASCII.GetBytes(kKey);
		aes.IV = Encoding.ASCII.GetBytes(kIV);
		return aes;
	}

	public static string Encrypt(string plain)
	{
		using (Aes aes = Create())
		{
			byte[] bytes = Encoding.UTF8.GetBytes(plain ?? "");
			return Convert.ToBase64String(aes.EncryptCbc(bytes, aes.IV, PaddingMode.PKCS7));
		}
	}

	/// <summary>
	/// Text that is not such cipher text (not Base64, not whole blocks, bad padding, not UTF-8),
	/// e.g. "Time Out!" or plain JSON, comes back unchanged, and so do null and "".
	/// </summary>
	public static string Decipher(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return text;
		}
		try
		{
			byte[] bytes = Convert.FromBase64String(text);
			if (bytes.Length == 0 || bytes.Length % 16 != 0)
			{
				return text;
			}
			using (Aes aes = Create())
			{
				return new UTF8Encoding(false, true).GetString(aes.DecryptCbc(bytes, aes.IV, PaddingMode.PKCS7));
			}
		}
		catch (Exception)
		{
			return text;
		}
	}
}
