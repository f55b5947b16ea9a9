/*
 * Checks the Title scene through the Play harness: boot and the managers that persist across it,
 * new game and continue routing by saved progress, the part-two background and the credits roll.
 * Each test seeds progress with Play.Fresh, taps or waits through Play.Run, and inspects the
 * scene, UI, BGM and SaveData.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TitleTests
{
	[Fact]
	public void Boot_opens_title_with_music_and_version_and_keeps_the_managers()
	{
		Play.Fresh("1-2", "1-1", "1-2");
		Assert.Equal("Title", Play.Scene);
		Assert.Equal("ver 1.0.0", Play.Get<Text>("Canvas/Version").text);
		Assert.True(Play.Bgm.isPlaying);
		Assert.Equal("Title", Play.Bgm.clip.name);
		Assert.True(Play.Active("Canvas/Continue"));
		var sound = Play.Find("SoundManager");
		var ads = Play.Find("AdManager");
		Play.Bgm.time = 5f;
		// Reloading Boot must reuse the surviving SoundManager and AdManager, keep the BGM
		// position and leave a single EventSystem rather than duplicates.
		Play.Run("load Boot");
		Assert.Equal("Title", Play.Scene);
		Assert.Same(sound, Play.Find("SoundManager"));
		Assert.Same(ads, Play.Find("AdManager"));
		Assert.Equal(5f, Play.Bgm.time);
		Assert.Single(Loop.roots, r => r.name == "EventSystem");
	}

	[Fact]
	public void New_game_starts_at_once_without_progress_and_asks_first_with_it()
	{
		Play.Fresh();
		Play.Run("tap Canvas/NewGame");
		Assert.Equal("Scenario", Play.Scene);
		Assert.Equal("1-1", GameContext.scenarioLabel);

		// With saved progress, NewGame first shows a confirm dialog; Cancel keeps the progress and
		// OK wipes it before starting.
		Play.Fresh("2-1", "1-1", "1-2", "2-1");
		Play.Run("tap Canvas/NewGame");
		Assert.Equal("Title", Play.Scene);
		Play.Run("tap Canvas/ConfirmDialog/Cancel");
		Assert.False(Play.Active("Canvas/ConfirmDialog"));
		Assert.Equal("2-1", SaveData.lastClearScenario);
		Play.Run("tap Canvas/NewGame", "tap Canvas/ConfirmDialog/OK");
		Assert.Equal("Scenario", Play.Scene);
		Assert.Null(SaveData.lastClearScenario);
		Assert.Empty(SaveData.clearedScenarioSet);
	}

	[Fact]
	public void Continue_follows_the_routing_and_part_two_changes_the_title()
	{
		Play.Fresh("2-6", "2-6");
		Assert.NotEqual("title2", Play.Get<Image>("Canvas/BG").sprite?.name);
		Play.Run("tap Canvas/Continue");
		Assert.Equal("CharaSelect", Play.Scene);

		Play.Fresh("D-2-1", "D-2-1");
		Assert.Equal("title2", Play.Get<Image>("Canvas/BG").sprite.name);
		// Here NewGame starts the scenario at once, with no dialog, and keeps D-2-1 as the last
		// clear.
		Play.Run("tap Canvas/NewGame");
		Assert.Equal("Scenario", Play.Scene);
		Assert.Equal("D-2-1", SaveData.lastClearScenario);
	}

	[Fact]
	public void Credits_roll_after_the_last_ending_then_title_music()
	{
		Play.Fresh("D-2-1", "D-2-1");
		ScenarioRoutingManager.LoadNextScene("GOOD-END");
		Play.Run("wait 0");
		Assert.True(Play.Active("Canvas/Credit"));
		Assert.Equal("Ending", Play.Bgm.clip.name);
		// The second credit text shows by 10 seconds and the roll ends within 20 more, restoring
		// the title music at full volume.
		Play.Run("wait 10");
		Assert.True(Play.Active("Canvas/Credit/Text2"));
		Play.Run("wait 20");
		Assert.False(Play.Active("Canvas/Credit"));
		Assert.Equal("Title", Play.Bgm.clip.name);
		Assert.Equal(1f, Play.Bgm.volume);
	}
}
