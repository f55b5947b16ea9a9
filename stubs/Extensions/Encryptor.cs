// Stand-in of the Extensions.Encryptor library: SHA1 of a text as hex, and AES with a fixed key for
// the save file's values. An empty string stays empty both ways.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Extensions
{
	public static class Encryptor
	{
		static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("save-data-key"));
		static readonly byte[] IV = MD5.HashData(Encoding.UTF8.GetBytes("save-data-iv"));

		public static string SHA1(string text)
		{
			return Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
		}

		public static string EncryptStringToBase64(string text)
		{
			if (string.IsNullOrEmpty(text)) return string.Empty;
			using (var aes = Aes.Create()) {
				aes.Key = Key;
				return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(text), IV));
			}
		}

		public static string DecryptStringToBase64(string base64)
		{
			if (string.IsNullOrEmpty(base64)) return string.Empty;
			using (var aes = Aes.Create()) {
				aes.Key = Key;
				return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(base64), IV));
			}
		}
	}
}
