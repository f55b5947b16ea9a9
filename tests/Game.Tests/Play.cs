using System;
using System.IO;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Plays the game through the player's typed commands, from a fresh start with no save data.
static class Play
{
	// Before any test touches the save data, so the user's own save file is never used.
	[System.Runtime.CompilerServices.ModuleInitializer]
	internal static void UseTemporarySaveFolder()
	{
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid());
	}

	public static void Fresh(string lastClear = null, params string[] cleared)
	{
		SaveData.DeleteAll();
		SaveData.LoadAll();
		SaveData.InitOnNewGame();
		SaveData.albumScenarioSet.Clear();
		SaveData.bgmVolume = SaveData.seVolume = 1f;
		SaveData.lastClearScenario = lastClear;
		foreach (var label in cleared) {
			SaveData.AddClearedScenario(label);
			SaveData.AddAlbumScenario(label);
		}
		SaveData.SaveAll();
		SaveData.Flush();
		GameContext.isAlbumMode = GameContext.viewCredit = false;
		GameContext.scenarioLabel = GameContext.scenarioBackSceneName = GameContext.debugReturnTo = null;
		GameContext.utageParamSetProc = null;
		GlobalSetting.IsDebug = false;
		Capture(Game.Start);
	}

	// Runs the commands and returns what the game printed.
	public static string Run(params string[] commands)
	{
		return Capture(() => { foreach (var command in commands) Game.Run(command); });
	}

	static string Capture(Action play)
	{
		var output = new StringWriter();
		var console = Console.Out;
		Console.SetOut(output);
		try {
			play();
		} finally {
			Console.SetOut(console);
		}
		Assert.DoesNotContain("Exception", output.ToString());
		return output.ToString();
	}

	// Taps through the current scenario until the engine ends it.
	public static string Tap(int times) { return Run(Enumerable.Repeat("tap Canvas/Tap", times).ToArray()); }

	public static GameObject Find(string path) { return Game.Find(path); }
	public static T Get<T>(string path) { return Find(path).GetComponent<T>(); }
	public static AudioSource Bgm { get { return Get<AudioSource>("SoundManager"); } }
	public static bool Active(string path) { var go = Find(path); return go != null && go.activeInHierarchy; }
	public static string Scene { get { return Application.loadedLevelName; } }
	public static T Field<T>(object target, string name) { return (T)target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(target); }
}
