/*
 * Base for save classes that store values in PlayerPrefs under the SHA1 of the key, with each
 * value turned into a string and encrypted to Base64. The getters return the given default when
 * nothing is stored. DateTime values go through the string methods as their ToBinary number.
 */
using Extensions;
using PreviewLabs;

public class BaseSaveData
{
	protected static int GetInt(string key, int value = 0)
	{
		string ret = PlayerPrefs.GetString(Encryptor.SHA1(key));
		if(string.IsNullOrEmpty(ret))
		{
			return value;
		}
		// A stored value that does not decrypt to an integer makes int.Parse throw.
		return int.Parse(Encryptor.DecryptStringToBase64(ret));
	}

	protected static void SetInt(string key, int value)
	{
		PlayerPrefs.SetString(Encryptor.SHA1(key), Encryptor.EncryptStringToBase64(value.ToString()));
	}

	protected static long GetLong(string key, long value = 0)
	{
		string ret = PlayerPrefs.GetString(Encryptor.SHA1(key));
		if(string.IsNullOrEmpty(ret))
		{
			return value;
		}
		return long.Parse(Encryptor.DecryptStringToBase64(ret));
	}
	
	protected static void SetLong(string key, long value)
	{
		PlayerPrefs.SetString(Encryptor.SHA1(key), Encryptor.EncryptStringToBase64(value.ToString()));
	}

	protected static float GetFloat(string key, float value = 0)
	{
		string ret = PlayerPrefs.GetString(Encryptor.SHA1(key));
		if(string.IsNullOrEmpty(ret))
		{
			return value;
		}
		// ToString and float.Parse both follow the current culture, so the decimal separator must
		// match between saving and loading.
		return float.Parse(Encryptor.DecryptStringToBase64(ret));
	}
	
	protected static void SetFloat(string key, float value)
	{
		PlayerPrefs.SetString(Encryptor.SHA1(key), Encryptor.EncryptStringToBase64(value.ToString()));
	}

	protected static string GetString(string key, string value = "")
	{
		string ret = PlayerPrefs.GetString(Encryptor.SHA1(key));
		if(string.IsNullOrEmpty(ret))
		{
			return value;
		}
		return Encryptor.DecryptStringToBase64(ret);
	}
	
	protected static void SetString(string key, string value)
	{
		PlayerPrefs.SetString(Encryptor.SHA1(key), Encryptor.EncryptStringToBase64(value));
	}

	protected static System.DateTime GetDateTime(string key)
	{
		// "null" marks a missing date, so an absent key yields the current time rather than a
		// fixed default.
		string dateString = GetString(key, "null");
		if(dateString == "null")
		{
			return System.DateTime.Now;
		}
		else
		{
			return System.DateTime.FromBinary(System.Convert.ToInt64(dateString));
		}
	}
	
	protected static void SetDateTime(string key, System.DateTime value)
	{
		// ToBinary keeps the DateTimeKind, which FromBinary restores in GetDateTime.
		SetString(key, value.ToBinary().ToString());
	}
}
