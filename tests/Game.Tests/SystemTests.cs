/*
 * Drives the game through the Play harness to check the Debug scene, save persistence, sound and
 * interstitial ads. Tests seed state with Play.Fresh or SaveData calls, issue tap, wait and load
 * commands through Play.Run, then inspect scenes, UI objects and the shared static state of
 * SaveData, GameContext, SoundManager and AdManager.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SystemTests
{
	const string Functions = "Canvas/FunctionList/Panel/Content/";

	[Fact]
	public void Debug_scene_plays_each_label_and_runs_its_functions()
	{
		Play.Fresh("1-2", "1-1", "1-2");
		GlobalSetting.IsDebug = true;
		Play.Run("load Title");
		Assert.Equal("進捗: 1-2クリア後", Play.Get<Text>("Canvas/ProgressLabel").text);
		Play.Run("tap Canvas/Debug");
		Assert.Equal("Debug", Play.Scene);
		// Collects the scenario button names in list order; each is played below, and their count
		// sizes the album check.
		var labels = Play.Find("Canvas/ScenarioCheck/Panel/Content").transform.Cast<Transform>().Select(t => t.name).ToList();
		Assert.Contains("EndingSelect", labels);
		Play.Run("wait 0.1");
		Assert.Equal(1f, Play.Get<Scrollbar>("Canvas/ScenarioCheck/Scrollbar").value);
		foreach (var label in labels) {
			Play.Run("tap Canvas/ScenarioCheck/Panel/Content/" + label);
			Assert.Equal(label, GameContext.scenarioLabel);
			// Advances the scenario by tapping, picking Decide whenever the ending confirm dialog
			// is up; the cap of 20 taps stops a stuck scenario from looping forever, so the next
			// assert fails instead.
			for (int i = 0; i < 20 && Play.Scene != "Debug"; i++) Play.Run(Play.Active("Canvas/EndingConfirm") ? "tap Canvas/EndingConfirm/Decide" : "tap Canvas/Tap");
			Assert.Equal("Debug", Play.Scene);
		}
		Assert.Equal("1-2", SaveData.lastClearScenario);

		Play.Run("tap " + Functions + "CompleteAlbum/Button");
		Assert.Equal(labels.Count, SaveData.albumScenarioSet.Count);
		Play.Run("tap " + Functions + "InitAlbum/Button");
		Assert.Empty(SaveData.albumScenarioSet);
		Play.Run("tap " + Functions + "AdCheck/Button");
		Assert.True(Play.Active("Ad/Close"));
		Play.Run("tap Ad/Close", "tap " + Functions + "JobCheck/Button");
		Assert.Equal("Job", Play.Scene);
		Assert.Equal(SceneName.Debug, GameContext.scenarioBackSceneName);
		Play.Run("load Debug", "tap " + Functions + "D-2-1/Button", "tap Canvas/Tap", "tap Canvas/EndingConfirm/Decide", "tap Canvas/Tap", "tap Canvas/Tap");
		Assert.Equal("D-2-1", SaveData.lastClearScenario);
		Play.Run("load Debug", "tap " + Functions + "BeforeClear/Button");
		Assert.Equal("Title", Play.Scene);
		Assert.Equal("2-6", SaveData.lastClearScenario);
		// The item is saved to disk first, so the later LoadAll shows that InitItem cleared the
		// stored list and not just memory.
		SaveData.itemIds.Add(1);
		SaveData.SaveAll();
		Play.Run("load Debug", "tap " + Functions + "InitItem/Button", "tap Canvas/Back");
		Assert.Equal("Title", Play.Scene);
		SaveData.LoadAll();
		Assert.Empty(SaveData.itemIds);
		Play.Run("load Debug", "tap " + Functions + "InitAll/Button");
		Assert.Null(SaveData.lastClearScenario);
		Play.Run("load Debug", "tap " + Functions + "ViewCredit/Button");
		Assert.True(Play.Active("Canvas/Credit"));
		Play.Run("load Debug", "tap " + Functions + "DisableDebug/Button");
		Assert.False(GlobalSetting.IsDebug);
		Assert.False(Play.Active("Canvas/Debug"));
	}

	/// <summary>
	/// Simulates a relaunch: it nulls the private static values cache of PreviewLabs.PlayerPrefs by
	/// reflection and resets SaveData's in-memory fields, so what LoadAll returns must come from
	/// what was persisted.
	/// </summary>
	static void Restart()
	{
		typeof(PreviewLabs.PlayerPrefs).GetField("values", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
		SaveData.InitOnNewGame();
		SaveData.albumScenarioSet.Clear();
		SaveData.LoadAll();
	}

	[Fact]
	public void Save_data_survives_a_restart_encrypted()
	{
		SaveData.DeleteAll();
		SaveData.LoadAll();
		string uuid = SaveData.uuid;
		Assert.NotEmpty(uuid);
		SaveData.lastClearScenario = null;
		SaveData.AddClearedScenario("1-1");
		SaveData.AddAlbumScenario("1-1");
		SaveData.itemIds.Add(7);
		SaveData.clear1 = true;
		SaveData.bgmVolume = 0.5f;
		SaveData.SaveAll();
		SaveData.Flush();
		// Neither a stored value nor a key name may appear in the prefs file as plain text.
		string file = File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"));
		Assert.DoesNotContain("1-1", file);
		Assert.DoesNotContain("lastClearScenario", file);

		Restart();
		Assert.Equal(uuid, SaveData.uuid);
		Assert.Null(SaveData.lastClearScenario);
		Assert.Equal(new[] { "1-1" }, SaveData.clearedScenarioSet);
		Assert.Equal(new[] { "1-1" }, SaveData.albumScenarioSet);
		Assert.Equal(new[] { 7 }, SaveData.itemIds);
		Assert.True(SaveData.clear1);
		Assert.Equal(0.5f, SaveData.bgmVolume);

		// Only SaveVolume runs here, so after the restart the volume persists while the unsaved
		// 2-1 does not.
		SaveData.lastClearScenario = "2-1";
		SaveData.seVolume = 0.25f;
		SaveData.SaveVolume();
		SaveData.Flush();
		Restart();
		Assert.Null(SaveData.lastClearScenario);
		Assert.Equal(0.25f, SaveData.seVolume);
	}

	[Fact]
	public void Sound_keeps_bgm_unless_restarted_plays_se_per_clip_and_switches_off()
	{
		Play.Fresh();
		// The private seSource array holds one source per SE constant, so each clip's playback can
		// be checked on its own.
		var se = Play.Field<AudioSource[]>(Play.Get<SoundManager>("SoundManager"), "seSource");
		Play.Bgm.time = 5f;
		SoundManager.PlayBgm(Sound.BGM_Title);
		Assert.Equal(5f, SoundManager.GetCurrentBgmTime());
		// Requesting the clip that is already playing keeps its position unless restart is passed.
		SoundManager.PlayBgm(Sound.BGM_Title, true);
		Assert.Equal(0f, SoundManager.GetCurrentBgmTime());
		SoundManager.PlaySe(Sound.SE_Cancel);
		Assert.True(se[Sound.SE_Cancel].isPlaying);
		Assert.False(se[Sound.SE_Button].isPlaying);
		SoundManager.SetEnable(false);
		try {
			Assert.False(SoundManager.IsBgmPlaying());
			Assert.False(se[Sound.SE_Cancel].isPlaying);
			SoundManager.PlayBgm(Sound.BGM_Home);
			Assert.False(SoundManager.IsBgmPlaying());
		} finally {
			SoundManager.SetEnable(true);
		}
		// The Home clip requested while sound was disabled is the one that resumes.
		SoundManager.PlayLastBgm();
		Assert.Equal("Home", Play.Bgm.clip.name);
		Assert.True(SoundManager.IsBgmPlaying());
	}

	[Fact]
	public void Ad_close_reaches_the_caller_of_show_interstitial()
	{
		Play.Fresh();
		int closed = 0;
		Assert.True(AdManager.instance.ShowInterstitial(() => closed++));
		Assert.False(AdManager.instance.CheckInterstitialLoaded());
		// While an ad is open, none counts as loaded, so this call is refused and its callback
		// must never run; closed ends at 1, not 11.
		Assert.False(AdManager.instance.ShowInterstitial(() => closed += 10));
		Play.Run("tap Ad/Close");
		Assert.Equal(1, closed);
		Assert.True(AdManager.instance.CheckInterstitialLoaded());
		Assert.Null(Play.Find("Ad"));
	}
}
