/*
 * Loads the scenario scenes on a chosen label and plays them with taps through Play. It checks the
 * clear the game saves, the parameters and settings it hands the stub engine before playing, and
 * the confirm, window, chat log, menu and loading views around it. The engine's printed text lines
 * come back in Play.Run's output, which several checks search.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Utage;
using Xunit;

public class ScenarioTests
{
	static AdvEngine Engine { get { return Play.Get<AdvEngine>("AdvEngine"); } }

	/// <summary>
	/// Sets the label to play and Home as the scene to return to, then loads scene; the returned
	/// output already holds the first text line, because the stub prints a line on reaching it and
	/// then waits for input.
	/// </summary>
	static string Open(string label, string scene = "Scenario")
	{
		GameContext.scenarioLabel = label;
		GameContext.scenarioBackSceneName = SceneName.Home;
		return Play.Run("load " + scene);
	}

	[Fact]
	public void A_played_scenario_records_its_clear_and_routes_on()
	{
		Play.Fresh("2-5", "1-1", "1-2", "2-1", "2-3", "2-5");
		SaveData.itemIds.Add(1);
		Open("A-1-1");
		Play.Tap(2);
		Assert.Equal("Scenario", Play.Scene);
		Assert.True(Play.Active("ProgressCanvas/Content/mei"));
		Play.Run("wait 1", "tap ProgressCanvas/Finish");
		Assert.Equal("Home", Play.Scene);

		Assert.Contains("[MessageWindow] 【2-6】放課後のゲームセンター", Open("2-6"));
		Play.Tap(2);
		// Save data is reset and loaded again, so these checks see what the 2-6 clear saved rather
		// than values still held in memory.
		SaveData.InitOnNewGame();
		SaveData.LoadAll();
		Assert.Equal("2-6", SaveData.lastClearScenario);
		Assert.Contains("2-6", SaveData.clearedScenarioSet);
		Assert.Contains("2-6", SaveData.albumScenarioSet);
		Assert.Contains(2, SaveData.missionIds);
	}

	[Fact]
	public void Flags_volumes_and_speed_are_set_before_playing()
	{
		Play.Fresh("C-2-3", "B-2-2", "B-4-3");
		SaveData.bgmVolume = 0.3f;
		SaveData.seVolume = 0.6f;
		Open("A-2-2");
		// The stub keeps the sheet's types, so the flags compare as bool; the volumes are expected
		// to come from SaveData.
		Assert.Equal(true, Engine.Param.GetParameter("flag_ABC_2_2"));
		Assert.Equal(true, Engine.Param.GetParameter("B_clear"));
		Assert.Equal(0.3f, Engine.SoundManager.BgmVolume);
		Assert.Equal(0.6f, Engine.SoundManager.SeVolume);
		Assert.Equal(0.5f, Engine.Config.MessageSpeed);

		GameContext.isAlbumMode = true;
		Open("C-2-2");
		Assert.Equal(false, Engine.Param.GetParameter("flag_ABC_2_2"));
	}

	[Fact]
	public void Ending_confirm_holds_the_script_until_decided_or_cancelled()
	{
		Play.Fresh("D-1-2", "D-1-1", "D-1-2");
		// One tap brings up the ending confirm, and while it is open further taps print no text
		// line.
		Open("D-2-1");
		Play.Tap(1);
		Assert.True(Play.Active("Canvas/EndingConfirm"));
		Assert.DoesNotContain("[MessageWindow]", Play.Tap(2));
		Assert.Contains("（D-2-1 のお話はここまで）", Play.Run("tap Canvas/EndingConfirm/Decide"));
		Assert.False(Play.Active("Canvas/EndingConfirm"));

		Open("D-2-1");
		Play.Tap(1);
		Assert.Contains("もう一度、よく考えた。", Play.Run("tap Canvas/EndingConfirm/Cancel"));
		Play.Tap(2);
		Assert.True(SaveData.trueEnd);
	}

	[Fact]
	public void Full_text_fade_window_speeds_text_and_fades_it_in()
	{
		Play.Fresh("A-1-1", "A-1-1");
		Open("1-1");
		// The full-text fade window starts with the text below half alpha and the wait icon off,
		// is fully shown after 1.5 seconds, and raises the message speed to 10000 until the next
		// tap.
		var text = Play.Get<Text>("Canvas/MessageWindowFullTextFade/Text");
		Assert.Equal("――ある春の日。", text.text);
		Assert.Equal(10000f, Engine.Config.MessageSpeed);
		Assert.True(text.color.a < 0.5f);
		Assert.False(Play.Get<Image>("Canvas/MessageWindowFullTextFade/WaitIcon").enabled);
		Play.Run("wait 1.5");
		Assert.Equal(1f, text.color.a, 3);
		Assert.True(Play.Get<Image>("Canvas/MessageWindowFullTextFade/WaitIcon").enabled);
		Play.Tap(1);
		Assert.Equal(0.5f, Engine.Config.MessageSpeed);
	}

	[Fact]
	public void Chat_view_logs_each_message_with_the_partner_icon()
	{
		Play.Fresh("A-3-3", "A-3-3");
		Open("A-3-4", "ScenarioLine");
		Assert.True(Play.Active("Canvas/Scroll/Content/MonoLogueBG"));
		Play.Tap(1);
		Assert.False(Play.Active("Canvas/Scroll/Content/MonoLogueBG"));
		Assert.Equal("lineIcon0", Play.Get<Image>("Canvas/Scroll/Content/MessageWindowLeft/RootChildren/Icon").sprite.name);
		Play.Tap(1);
		var firstCopy = Play.Find("Canvas/Scroll/Content/MessageWindowLeft(Clone)");
		Assert.True(firstCopy.activeSelf);
		Assert.Equal("A-3-4からメッセージが届いた。", firstCopy.transform.Find("Text").GetComponent<Text>().text);
		Assert.True(firstCopy.transform.Find("RootChildren/Icon").GetComponent<Image>().enabled);
		Play.Tap(10);
		// Unity's overloaded == is true for a destroyed object, which Assert.Null would not see.
		// After ten more taps the oldest copy is gone and the active clones number exactly MaxLog.
		Assert.True(firstCopy == null);
		Assert.Equal(Engine.BacklogManager.MaxLog, Play.Find("Canvas/Scroll/Content").transform.Cast<Transform>().Count(t => t.name.EndsWith("(Clone)") && t.gameObject.activeSelf));
	}

	[Fact]
	public void Menu_slides_open_closes_on_log_hides_until_tap_and_follows_its_window()
	{
		Play.Fresh("A-1-1", "A-1-1");
		Open("1-1");
		Assert.False(Play.Active("Canvas/MenuPanel"));
		Play.Tap(1);
		Play.Run("tap Canvas/MenuPanel/MenuButton");
		Assert.True(Play.Active("Canvas/MenuPanel/Panel"));
		Assert.False(Play.Active("Canvas/MenuPanel/Panel/End"));
		Play.Run("wait 0.5");
		// Closing and reopening 0.1 seconds apart must still end open at x -130.
		Assert.Equal(-130f, Play.Find("Canvas/MenuPanel/Panel").transform.localPosition.x, 3);
		Play.Run("tap Canvas/MenuPanel/MenuButton", "wait 0.1", "tap Canvas/MenuPanel/MenuButton", "wait 0.5");
		Assert.True(Play.Active("Canvas/MenuPanel/Panel"));
		Assert.Equal(-130f, Play.Find("Canvas/MenuPanel/Panel").transform.localPosition.x, 3);
		Play.Run("tap Canvas/MenuPanel/Panel/Log");
		Assert.False(Play.Active("Canvas/MenuPanel/Panel"));

		// The tap after Hide prints no text line, which matches the stub's Input: while
		// AdvUiManager.Status is Hide, a tap only sets it back to Active.
		Play.Run("tap Canvas/MenuPanel/MenuButton", "tap Canvas/MenuPanel/Panel/Hide");
		Assert.False(Play.Active("Canvas/MenuPanel/MenuButton"));
		Assert.False(Play.Active("Canvas/Mission"));
		Assert.DoesNotContain("[MessageWindow]", Play.Tap(1));
		Assert.True(Play.Active("Canvas/MenuPanel/MenuButton"));
		Assert.True(Play.Active("Canvas/Mission"));

		GameContext.isAlbumMode = true;
		GameContext.selectedCharacter = Resources.Load<Character>("Characters/mei");
		Open("A-1-1");
		Play.Run("tap Canvas/MenuPanel/MenuButton", "tap Canvas/MenuPanel/Panel/End");
		Assert.Equal("Home", Play.Scene);
	}

	[Fact]
	public void Loading_card_waits_for_the_interstitial_or_shows_the_no_ad_picture()
	{
		Play.Fresh("A-4-1", "A-4-1");
		Open("A-4-2");
		Play.Tap(2);
		Play.Run("tap LoadingCanvas/DummyLoading", "wait 3");
		Assert.Equal("Scenario", Play.Scene);
		Play.Run("tap Ad/Close", "wait 1");
		Assert.Equal("Home", Play.Scene);

		// With ADS_NO_FILL the card shows the no-ad picture and leaves on its own after 3 seconds;
		// finally clears the variable so later tests, which Play runs one at a time, start without
		// it.
		Environment.SetEnvironmentVariable("ADS_NO_FILL", "1");
		try {
			Play.Fresh("1-2", "1-1", "1-2");
			Open("2-1");
			Play.Tap(2);
			var card = Play.Get<Image>("LoadingCanvas/DummyLoading");
			Assert.Equal("noAd", card.sprite.name);
			Assert.Equal(320f, card.rectTransform.sizeDelta.x, 3);
			Assert.Contains("cannot tap", Play.Run("tap LoadingCanvas/DummyLoading"));
			Play.Run("wait 3");
			Assert.Equal("Home", Play.Scene);
		} finally {
			Environment.SetEnvironmentVariable("ADS_NO_FILL", null);
		}
	}
}
