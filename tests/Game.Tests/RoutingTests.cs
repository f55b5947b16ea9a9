/*
 * Calls ScenarioRoutingManager directly against save data set up by Play.Fresh. It checks the next
 * scene and label for a cleared label, which scenarios are released, which places triggers and the
 * map allow, the extra labels chosen by items or clears, and what saving a clear changes. Several
 * tests change SaveData between calls and depend on that order.
 */
using System.Collections.Generic;
using Xunit;

public class RoutingTests
{
	/// <summary>
	/// Runs a zero-second wait after asking for the next scene, and only then reads the loaded
	/// scene name.
	/// </summary>
	static string Next(string label)
	{
		ScenarioRoutingManager.LoadNextScene(label);
		Play.Run("wait 0");
		return Play.Scene;
	}

	[Theory]
	[InlineData("1-1", "ScenarioLine", "1-2")]
	[InlineData("A-2-2", "Job", "A-2-2")]
	[InlineData("2-1", "Home", null)]
	[InlineData("NoEvent", "Home", null)]
	public void Next_scene_by_type(string label, string scene, string next)
	{
		// Each row starts with only its own label cleared; next is skipped for rows that expect
		// Home.
		Play.Fresh(label, label);
		Assert.Equal(scene, Next(label));
		if (next != null) Assert.Equal(next, GameContext.scenarioLabel);
	}

	[Fact]
	public void Job_comes_once_clear1_once_then_part_two_and_endings_by_flag()
	{
		Play.Fresh("A-2-2", "A-2-2");
		SaveData.jobEndScenarioSet.Add("A-2-2");
		Assert.Equal("Home", Next("A-2-2"));

		Play.Fresh("R-2-1", "R-2-1");
		// Routed once, R-2-1 goes to Title and sets clear1; routed again with clear1 set, it plays
		// D-1-1.
		Assert.Equal("Title", Next("R-2-1"));
		Assert.True(SaveData.clear1);
		Assert.Equal("Scenario", Next("R-2-1"));
		Assert.Equal("D-1-1", GameContext.scenarioLabel);

		Next("D-2-1");
		Assert.Equal("BAD-END", GameContext.scenarioLabel);
		SaveData.trueEnd = true;
		Next("D-2-1");
		Assert.Equal("GOOD-END", GameContext.scenarioLabel);

		// BAD-END returns to Title and resets the last cleared label, clear1 and viewCredit.
		Assert.Equal("Title", Next("BAD-END"));
		Assert.Null(SaveData.lastClearScenario);
		Assert.False(SaveData.clear1);
		Assert.False(GameContext.viewCredit);
	}

	[Fact]
	public void Release_needs_an_empty_trigger_or_two_finals_for_ex1()
	{
		// With only A-4-3… A-4-4 cleared, A-1-1 is released, A-2-2 and R-1-1 are not, and an
		// unknown label gives false; clearing C-4-5 as well releases R-1-1.
		Play.Fresh("2-6", "A-4-4");
		Assert.True(ScenarioRoutingManager.CheckReleaseByLabel("A-1-1"));
		Assert.False(ScenarioRoutingManager.CheckReleaseByLabel("A-2-2"));
		Assert.False(ScenarioRoutingManager.CheckReleaseByLabel("R-1-1"));
		Assert.False(ScenarioRoutingManager.CheckReleaseByLabel("no-such-label"));
		SaveData.AddClearedScenario("C-4-5");
		Assert.True(ScenarioRoutingManager.CheckReleaseByLabel("R-1-1"));
	}

	[Fact]
	public void Triggers_and_map_limits_follow_the_uncleared_next_parts()
	{
		// The road trigger from 2-1 holds only until 2-3 is cleared, and the map limit shrinks
		// with it; 1-2 and unknown labels give a null limit.
		Play.Fresh("2-1", "2-1");
		Assert.True(ScenarioRoutingManager.CheckSceneByTrigger("2-1", "road"));
		Assert.False(ScenarioRoutingManager.CheckSceneByTrigger("2-1", "park"));
		Assert.False(ScenarioRoutingManager.CheckSceneByTrigger("no-such-label", "park"));
		Assert.Equal(new HashSet<string> { "road", "tearoom" }, ScenarioRoutingManager.GetMapLimit("2-1"));
		SaveData.AddClearedScenario("2-3");
		Assert.False(ScenarioRoutingManager.CheckSceneByTrigger("2-1", "road"));
		Assert.Equal(new HashSet<string> { "tearoom" }, ScenarioRoutingManager.GetMapLimit("2-1"));
		Assert.Equal(new HashSet<string> { "school" }, ScenarioRoutingManager.GetMapLimit("2-3"));
		Assert.Equal(new HashSet<string> { "park", "arcade" }, ScenarioRoutingManager.GetMapLimit("2-5"));
		Assert.Equal(new HashSet<string> { "park" }, ScenarioRoutingManager.GetMapLimit("D-1-1"));
		Assert.Equal(new HashSet<string> { "arcade" }, ScenarioRoutingManager.GetMapLimit("D-1-2"));
		Assert.Null(ScenarioRoutingManager.GetMapLimit("1-2"));
		Assert.Null(ScenarioRoutingManager.GetMapLimit("no-such-label"));
	}

	[Fact]
	public void Extra_jumps_by_item_and_by_cleared_scenario()
	{
		// The ex labels are chosen only once item 2 is held or A-4-4 is cleared; a trigger that
		// fits no scenario returns false.
		Play.Fresh("A-2-2", "A-2-2");
		ScenarioRoutingManager.LoadSceneByTrigger("A-2-2", "park");
		Assert.Equal("A-2-3", GameContext.scenarioLabel);
		SaveData.itemIds.Add(2);
		ScenarioRoutingManager.LoadSceneByTrigger("A-2-2", "park");
		Assert.Equal("A-2-3ex", GameContext.scenarioLabel);
		ScenarioRoutingManager.LoadSceneByTrigger("B-2-2", "tearoom");
		Assert.Equal("B-2-3", GameContext.scenarioLabel);
		SaveData.AddClearedScenario("A-4-4");
		ScenarioRoutingManager.LoadSceneByTrigger("B-2-2", "tearoom");
		Assert.Equal("B-2-3ex", GameContext.scenarioLabel);
		Assert.False(ScenarioRoutingManager.LoadSceneByTrigger("A-2-2", "road"));
	}

	[Fact]
	public void Saving_a_clear_gains_and_uses_items_and_missions()
	{
		// 1-2 grants item 1, A-2-2 grants mission 1, and 2-5 leaves the item list empty; NoEvent
		// is neither recorded as cleared nor made the last cleared label.
		Play.Fresh("1-1", "1-1");
		ScenarioRoutingManager.SaveSceneClear("1-2");
		Assert.Equal(new[] { 1 }, SaveData.itemIds);
		ScenarioRoutingManager.SaveSceneClear("A-2-2");
		Assert.Equal(new[] { 1 }, SaveData.missionIds);
		ScenarioRoutingManager.SaveSceneClear("2-5");
		Assert.Empty(SaveData.itemIds);
		Assert.Equal("2-5", SaveData.lastClearScenario);
		ScenarioRoutingManager.SaveSceneClear("NoEvent");
		Assert.Equal("2-5", SaveData.lastClearScenario);
		Assert.DoesNotContain("NoEvent", SaveData.clearedScenarioSet);
	}
}
