using UnityEngine;

/// <summary>
/// The application version shown on the title screen.
/// </summary>
public static class Version
{
	public static string GetAppVersion()
	{
		return Application.version;
	}
}
