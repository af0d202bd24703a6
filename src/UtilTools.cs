using System.Security.Cryptography;
using System.Text;

public static class UtilTools
{
	/// <summary>
	/// MD5 of the UTF-8 text as lower-case hex, e.g. the signature in every video/in report.
	/// </summary>
	public static string EncryptString(string str)
	{
		byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(str));
		StringBuilder sb = new StringBuilder();
		foreach (byte b in hash)
		{
			sb.Append(b.ToString("x2"));
		}
		return sb.ToString();
	}
}
