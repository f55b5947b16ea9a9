/*
 * Plays the character select, character progress and part-time job scenes through Play. It checks
 * which heroines can be chosen after given clears and which label each starts, how the progress
 * bar and status move after a clear, and how brushing dirt off iron balls is counted and rewarded.
 * Waits and taps follow each scene's timing, so a changed animation length can break them.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SelectJobTests
{
	const string Panel = "Canvas/CharacterPanel/";
	static readonly string[] Heroines = { "mei", "chacha", "meguri", "ririka" };
	/// <summary>
	/// Keeps the heroines whose select button is tappable, in the Heroines order, so the expected
	/// arrays follow that order.
	/// </summary>
	static string[] Open() { return Heroines.Where(id => Play.Get<Button>(Panel + id).interactable).ToArray(); }

	[Fact]
	public void Character_select_opens_characters_by_progress_and_starts_their_scenario()
	{
		Play.Fresh("2-6", "2-6");
		Play.Run("load CharaSelect", "tap Ad/Close");
		Assert.True(Play.Active("Canvas/Characters"));
		Assert.Equal(new[] { "mei", "chacha", "meguri" }, Open());
		// Cancel must keep the panel, and a second pick confirmed with OK starts B-1-1.
		Play.Run("tap " + Panel + "chacha");
		Assert.Equal("チャチャ", Play.Get<Text>("Canvas/Confirm/Name").text);
		Assert.True(Play.Active("Canvas/Confirm/Chara/chacha"));
		Assert.False(Play.Active("Canvas/Confirm/Rubies/mei"));
		Assert.False(Play.Active("Canvas/Confirm/Status"));
		Play.Run("tap Canvas/Confirm/Cancel");
		Assert.True(Play.Active(Panel + "chacha"));
		Play.Run("tap " + Panel + "chacha", "tap Canvas/Confirm/OK");
		Assert.Equal("B-1-1", GameContext.scenarioLabel);

		Play.Fresh("A-4-3", "A-1-1", "A-2-3-2", "A-4-2", "A-4-3");
		Play.Run("load CharaSelect", "tap Ad/Close");
		Assert.Equal(new[] { "mei" }, Open());
		Play.Run("tap " + Panel + "mei");
		Assert.Equal("status1", Play.Get<Image>("Canvas/Confirm/Status").sprite.name);
		Play.Run("tap Canvas/Confirm/OK");
		Assert.Equal("A-4-4", GameContext.scenarioLabel);

		Play.Fresh("B-S", "A-1-1", "A-2-3-2", "A-4-2", "A-4-4", "B-1-1", "B-4-1", "B-4-a1", "B-4-3");
		Play.Run("load CharaSelect", "tap Ad/Close");
		Assert.True(Play.Active(Panel + "mei/clear"));
		Assert.False(Play.Active(Panel + "meguri/clear"));
		Assert.Equal(new[] { "ririka" }, Open());
		Play.Run("tap " + Panel + "ririka", "tap Canvas/Confirm/OK");
		Assert.Equal("R-2-1", GameContext.scenarioLabel);
	}

	[Fact]
	public void Character_progress_animates_one_step_then_changes_the_status()
	{
		// For A-2-3-2 only mei shows; within one second her bar goes from 0.2 to 0.3 and her
		// status sprite from status0 to status1.
		Play.Fresh("A-2-3-2", "A-1-1", "A-2-2", "A-2-3-2");
		GameContext.scenarioLabel = "A-2-3-2";
		Play.Run("load CharaProgress");
		const string mei = "ProgressCanvas/Content/mei/";
		Assert.False(Play.Active("ProgressCanvas/Content/chacha"));
		Assert.Equal(0.2f, Play.Get<Image>(mei + "BarBack/Bar").fillAmount, 3);
		Assert.Equal("status0", Play.Get<Image>(mei + "Status").sprite.name);
		Play.Run("wait 1");
		Assert.Equal(0.3f, Play.Get<Image>(mei + "BarBack/Bar").fillAmount, 3);
		Assert.Equal("status1", Play.Get<Image>(mei + "Status").sprite.name);

		Play.Fresh("A-4-4", "A-1-1", "A-2-3-2", "A-4-4");
		GameContext.scenarioLabel = "A-4-4";
		Play.Run("load CharaProgress", "wait 1");
		Assert.False(Play.Active(mei + "Status"));
		Assert.Equal(Color.gray, Play.Get<Image>(mei + "BarBack/Bar").color);
		Play.Run("tap ProgressCanvas/Finish");
		Assert.True(CharaProgressController.instance.animEnd);
	}

	/// <summary>
	/// Washes the current ball with the debug Clean button, then waits six seconds.
	/// </summary>
	static void WashAndWait()
	{
		Play.Run("tap Canvas/DebugPanel/Clean", "wait 6");
	}

	[Fact]
	public void Part_time_job_brushes_dirt_and_grants_the_graded_item()
	{
		// The debug panel stays hidden because Play.Fresh turns IsDebug off.
		Play.Fresh("A-2-2", "A-2-2");
		GameContext.scenarioLabel = "A-2-2";
		Play.Run("load Job");
		Assert.True(Play.Active("Canvas/Loading"));
		Assert.False(Play.Active("Canvas/DebugPanel"));
		Play.Run("wait 2.1");
		Assert.True(Play.Active("Canvas/Explain1"));
		Assert.True(Play.Find("Canvas/Explain1").transform.position.x > 400f);
		Play.Run("tap Canvas/Explain1/Next", "tap Canvas/Explain2/Next", "wait 1");
		Assert.False(Play.Active("Canvas/Explain1"));
		Assert.Equal(0f, Play.Find("Canvas/Explain3").transform.position.x);
		Play.Run("tap Canvas/Explain3/Start", "wait 2");
		var ball = Play.Find("Tasks/Task1/IronBall").transform;
		float turned = ball.eulerAngles.y;
		// A 20-pixel drag that starts on a dirt spot brushes it (50%) and leaves the ball's angle;
		// the same drag started on the ball lowers its y angle by 16 degrees.
		Play.Run("press Tasks/Task1/IronBall/Dirt1", "drag 20 0", "release");
		Assert.Equal(turned, ball.eulerAngles.y, 3);
		Assert.Equal("50%", Play.Get<Text>("Canvas/Cleaness/Text").text);
		Play.Run("press Tasks/Task1/IronBall", "drag 20 0", "release");
		Assert.Equal(turned - 16f, ball.eulerAngles.y, 3);

		// Pressing Dirt2 and then the ball with no release brushes nothing; pressing and releasing
		// Dirt2, then waiting six seconds, reaches 100% and scales the spot to 0.
		Play.Run("press Tasks/Task1/IronBall/Dirt2", "wait 0.1", "press Tasks/Task1/IronBall", "wait 0.1");
		Assert.Equal("50%", Play.Get<Text>("Canvas/Cleaness/Text").text);
		Play.Run("press Tasks/Task1/IronBall/Dirt2", "release", "wait 6");
		Assert.Equal("100%", Play.Get<Text>("Canvas/Cleaness/Text").text);
		Assert.Equal(0f, Play.Find("Tasks/Task1/IronBall/Dirt2").transform.localScale.x);
		Assert.Equal("1個洗いました。あと4個です。続けますか？", Play.Get<Text>("Canvas/ContinueConfirm/Text").text);
		Play.Run("tap Canvas/ContinueConfirm/Finish");
		Assert.Equal("普通の鉄球をもらって終わりますか？", Play.Get<Text>("Canvas/FinishConfirm/Text").text);
		Play.Run("tap Canvas/FinishConfirm/Cancel");
		Assert.True(Play.Active("Canvas/ContinueConfirm"));
		// OK grants item 3 and records A-2-2's job as ended, the set RoutingTests fills to send
		// A-2-2 to Home.
		Play.Run("tap Canvas/ContinueConfirm/Finish", "tap Canvas/FinishConfirm/OK");
		Assert.Equal("普通の鉄球(メイ)を手に入れた！", Play.Get<Text>("Canvas/ItemGain/Text").text);
		Assert.Contains(3, SaveData.itemIds);
		Assert.Contains("A-2-2", SaveData.jobEndScenarioSet);
		Play.Run("wait 5.1");
		Assert.Equal("Home", Play.Scene);
	}

	[Fact]
	public void Five_balls_give_the_good_item_and_develop_mode_returns()
	{
		Play.Fresh("C-2-2", "C-2-2");
		GlobalSetting.IsDebug = true;
		GameContext.scenarioLabel = null;
		GameContext.scenarioBackSceneName = SceneName.Debug;
		Play.Run("load Job", "wait 2.1", "tap Canvas/Explain1/Next", "tap Canvas/Explain2/Next", "tap Canvas/Explain3/Start", "wait 2");
		// Four washes each followed by Continue, then a fifth, reach 5/5; this grants item 2
		// instead of 3 and returns to the Debug scene.
		for (int i = 0; i < 4; i++) {
			WashAndWait();
			Play.Run("tap Canvas/ContinueConfirm/Continue", "wait 2");
		}
		WashAndWait();
		Assert.Equal("5/5", Play.Get<Text>("Canvas/CleanCount").text);
		Assert.Contains(2, SaveData.itemIds);
		Play.Run("wait 5.1");
		Assert.Equal("Debug", Play.Scene);
	}
}
