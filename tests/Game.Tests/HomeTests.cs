/*
 * Drives the Home scene through Play, each case starting from save data rebuilt by Play.Fresh with
 * a chosen last cleared label and set of cleared labels. It then checks the footer, map, character
 * list and profile, album, mission list, help and settings. Objects are read by hierarchy path, so
 * moving or renaming one breaks these checks. Where a test changes SaveData between checks, it
 * loads Home again before checking.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Utage;
using Xunit;

public class HomeTests
{
	const string Content = "Canvas/CharaAlbum/Panel/Content/";
	/// <summary>
	/// Names of the direct children of path whose own active flag is on, in sibling order, so
	/// comparing with an array also checks order. Because activeSelf is used, a child still counts
	/// while its parent is hidden.
	/// </summary>
	static string[] Shown(string path) { return Play.Find(path).transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name).ToArray(); }

	/// <summary>
	/// Each cleared label is also added to the album set by Play.Fresh, and every call resets save
	/// data and game context, so a later case never inherits an earlier one's progress.
	/// </summary>
	static void Home(string lastClear, params string[] cleared)
	{
		Play.Fresh(lastClear, cleared);
		Play.Run("load Home");
	}

	[Fact]
	public void Footer_icon_heart_music_and_part_two()
	{
		// Last cleared A-2-3-2 expects the first icon at width 100, no heart and the Home music;
		// the later cases change only the last cleared label and check what differs.
		Home("A-2-3-2", "A-1-1", "A-2-2", "A-2-3-2");
		Assert.Equal("charaIcon0", Play.Get<Image>("Canvas/Footer/Chara").sprite.name);
		Assert.Equal(100f, Play.Get<Image>("Canvas/Footer/Chara").rectTransform.sizeDelta.x);
		Assert.False(Play.Active("Canvas/Footer/Chara/Heart"));
		Assert.Equal("Home", Play.Bgm.clip.name);

		Home("B-4-d1", "B-4-d1");
		Assert.Equal("charaIcon1", Play.Get<Image>("Canvas/Footer/Chara").sprite.name);
		Assert.True(Play.Active("Canvas/Footer/Chara/Heart"));

		Home("D-1-1", "D-1-1");
		Assert.Equal("charaIcon3", Play.Get<Image>("Canvas/Footer/Chara").sprite.name);
		Assert.False(Play.Get<Button>("Canvas/Footer/Chara").interactable);

		Home("2-3", "2-3");
		Assert.Equal("Title", Play.Bgm.clip.name);
	}

	[Fact]
	public void Map_shows_places_by_routing_and_goes_to_the_chosen_one()
	{
		// After 2-1 only road and tearoom remain active on the map, the same set RoutingTests gets
		// from GetMapLimit for 2-1.
		Home("2-1", "2-1");
		Assert.Equal(new[] { "road", "tearoom" }, Shown("Canvas/Map"));

		Home("2-3", "2-3");
		Assert.Equal(new[] { "ShowSchool" }, Shown("Canvas/Map"));
		Play.Run("tap Canvas/Map/ShowSchool");
		Assert.Equal(new[] { "school", "Close" }, Shown("Canvas/School"));

		Home("1-2", "1-2");
		var shown = Shown("Canvas/Map");
		Assert.Equal(3, shown.Length);
		Assert.Contains("park", shown);
		// Takes whichever non-park place comes first, so the case holds whatever the other two
		// places are; confirming it is expected to give the NoEvent label.
		Play.Run("tap Canvas/Map/" + shown.First(p => p != "park"), "tap Canvas/PlaceConfirm/OK");
		Assert.Equal("NoEvent", GameContext.scenarioLabel);
		Play.Tap(2);
		Assert.Equal("Home", Play.Scene);
		Play.Run("tap Canvas/Map/park");
		Assert.Equal("公園に行きますか？", Play.Get<Text>("Canvas/PlaceConfirm/Text").text);
		Play.Run("tap Canvas/PlaceConfirm/OK");
		Assert.Equal("2-1", GameContext.scenarioLabel);
		// The stub's GetParameter returns the stored object, so these place values compare as
		// strings.
		var engine = Play.Get<AdvEngine>("AdvEngine");
		Assert.Equal("公園", engine.Param.GetParameter("place"));
		Assert.Equal("park", engine.Param.GetParameter("place_id"));
		Assert.Equal("park_1", engine.Param.GetParameter("place_bg"));

		Home("A-1-1", "A-1-1");
		// From A-1-1 the classroom is reached through the school panel. After OK the Notify part
		// shows, a second OK prints cannot tap, and only after 0.6 seconds is the label A-2-2.
		Play.Run("tap Canvas/Map/ShowSchool", "tap Canvas/School/classroom", "tap Canvas/PlaceConfirm/OK");
		Assert.True(Play.Active("Canvas/PlaceConfirm/Notify"));
		Assert.Contains("cannot tap", Play.Run("tap Canvas/PlaceConfirm/OK"));
		Play.Run("wait 0.6");
		Assert.Equal("A-2-2", GameContext.scenarioLabel);
	}

	[Fact]
	public void Character_list_and_profile()
	{
		Home("C-4-5", "A-1-1", "A-2-2", "A-2-3-2", "C-1-1", "C-2-2", "C-4-5");
		Play.Run("tap Canvas/Footer/Chara");
		const string list = "Canvas/CharaList/Panel/Content/";
		Assert.Equal(0.3f, Play.Get<Image>(list + "mei/BarBack/Bar").fillAmount, 3);
		Assert.Equal("status1", Play.Get<Image>(list + "mei/Status").sprite.name);
		Assert.False(Play.Active(list + "chacha/Status"));
		Assert.False(Play.Active(list + "meguri/Status"));
		Assert.Equal(Color.gray, Play.Get<Image>(list + "meguri/BarBack/Bar").color);
		Assert.False(Play.Active(list + "gorosuke"));
		Play.Run("tap " + list + "mei/Select");
		Assert.Equal("メイ", Play.Get<Text>("Canvas/CharaProfile/CaptionBack/Name").text);
		Assert.Equal("17歳", Play.Get<Text>("Canvas/CharaProfile/Profile/Age").text);
		Assert.True(Play.Active("Canvas/CharaProfile/Base/mei"));
		Assert.False(Play.Active("Canvas/CharaProfile/Base/chacha"));
		Assert.True(Play.Active("Canvas/CharaProfile/Album"));
	}

	/// <summary>
	/// Taps the album's Close first, so it expects the album to be open, then goes back through the
	/// list and profile to open another character's album.
	/// </summary>
	static void Album(string id)
	{
		Play.Run("tap Canvas/CharaAlbum/Close", "tap Canvas/Footer/Chara", "tap Canvas/CharaList/Panel/Content/" + id, "tap Canvas/CharaProfile/Album");
	}

	[Fact]
	public void Album_shows_viewed_items_folds_chapters_and_replays()
	{
		// With A-1-1, A-2-2 and A-2-3ex in the album set, mei's completion text is expected to
		// read 23.
		Home("A-2-3ex", "A-1-1", "A-2-2", "A-2-3ex");
		Play.Run("tap Canvas/Footer/Chara", "tap Canvas/CharaList/Panel/Content/mei", "tap Canvas/CharaProfile/Album");
		Assert.Equal("23", Play.Get<Text>("Canvas/CharaAlbum/CompRate/Text").text);
		Assert.False(Play.Active(Content + "A-2-2"));
		Play.Run("tap " + Content + "Chapter2");
		Assert.True(Play.Active(Content + "A-2-2"));
		// A-2-3 shows its title yet cannot be tapped, while A-2-3-2 shows only the placeholder.
		Assert.Equal("公園の約束", Play.Get<Text>(Content + "A-2-3/Text").text);
		Assert.Equal("？？？？？", Play.Get<Text>(Content + "A-2-3-2/Text").text);
		Assert.Contains("cannot tap", Play.Run("tap " + Content + "A-2-3"));
		Play.Run("tap " + Content + "Chapter2");
		Assert.False(Play.Active(Content + "A-2-2"));

		Play.Run("tap " + Content + "Chapter1", "tap " + Content + "A-1-1");
		Assert.Equal("「メイの話」を見ますか？", Play.Get<Text>("Canvas/CharaAlbum/Confirm/Text").text);
		Play.Run("tap Canvas/CharaAlbum/Confirm/Cancel");
		Assert.False(Play.Active("Canvas/CharaAlbum/Confirm"));
		Play.Run("tap " + Content + "A-1-1", "tap Canvas/CharaAlbum/Confirm/OK");
		Assert.Equal("Scenario", Play.Scene);
		Play.Tap(2);
		Assert.Equal("Home", Play.Scene);
		Assert.True(Play.Active("Canvas/CharaAlbum"));
		Assert.Equal("メイ", Play.Get<Text>("Canvas/CharaAlbum/CaptionBack/Name").text);
		// Replaying from the album leaves the last cleared label unchanged.
		Assert.Equal("A-2-3ex", SaveData.lastClearScenario);

		Album("chacha");
		Album("mei");
		// The trailing slash is dropped so Find returns Content itself; after switching to chacha
		// and back, Chapter1 must sit directly before A-1-1.
		var content = Play.Find(Content.TrimEnd('/')).transform;
		Assert.Equal(content.Find("A-1-1").GetSiblingIndex() - 1, content.Find("Chapter1").GetSiblingIndex());
		Album("ririka");
		Assert.Equal("0", Play.Get<Text>("Canvas/CharaAlbum/CompRate/Text").text);
	}

	[Fact]
	public void Missions_held_and_open_are_listed_with_their_progress()
	{
		// Mission 1 goes into save data after Fresh, so Home is loaded again before the badge is
		// checked.
		Home("A-2-2", "A-1-1", "A-2-2");
		SaveData.missionIds.Add(1);
		Play.Run("load Home");
		Assert.True(Play.Active("Canvas/Footer/Mission/Badge"));
		Play.Run("tap Canvas/Footer/Mission");
		Assert.Equal("メイの写真を届けよう", Play.Get<Text>("Canvas/MissionList/Panel/Content/Item(Clone)/Text").text);
		Assert.Equal("・屋上で写真を見つける", Play.Get<Text>("Canvas/MissionList/Panel/Content/Item2(Clone)/Progress1").text);
		Assert.False(Play.Active("Canvas/MissionList/Panel/Content/Item2(Clone)/Check"));
		Assert.Equal("・？？？？？", Play.Get<Text>("Canvas/MissionList/Panel/Content/Item2(Clone)/Progress2").text);

		SaveData.AddClearedScenario("A-2-3-2");
		Play.Run("load Home", "tap Canvas/Footer/Mission");
		Assert.True(Play.Active("Canvas/MissionList/Panel/Content/Item2(Clone)/Check"));
		Assert.Equal("・メイに写真を渡す", Play.Get<Text>("Canvas/MissionList/Panel/Content/Item2(Clone)/Progress2").text);

		SaveData.AddClearedScenario("A-4-4");
		Play.Run("load Home");
		Assert.False(Play.Get<Button>("Canvas/Footer/Mission").interactable);
		Assert.False(Play.Active("Canvas/Footer/Mission/Badge"));
	}

	[Fact]
	public void Help_opens_one_paragraph_and_settings_save_the_volumes()
	{
		Home("2-1", "2-1");
		// Help headers act as an accordion: one paragraph at a time, and tapping the open header
		// again closes them all.
		Play.Run("tap Canvas/Footer/Help", "tap Canvas/Help/Panel/Content/Head2");
		Assert.Equal(new[] { "Paragraph2" }, Shown("Canvas/Help/Panel/Content").Where(n => n.StartsWith("Paragraph")));
		Play.Run("tap Canvas/Help/Panel/Content/Head1");
		Assert.Equal(new[] { "Paragraph1" }, Shown("Canvas/Help/Panel/Content").Where(n => n.StartsWith("Paragraph")));
		Play.Run("tap Canvas/Help/Panel/Content/Head1");
		Assert.DoesNotContain(Shown("Canvas/Help/Panel/Content"), n => n.StartsWith("Paragraph"));
		Play.Run("wait 0.1", "slide Canvas/Help/Slider 0.3");
		Assert.Equal(0.3f, Play.Get<ScrollRect>("Canvas/Help/Panel").verticalNormalizedPosition, 3);

		Play.Run("tap Canvas/Help/Close", "tap Canvas/Footer/Setting");
		Assert.Equal(1f, Play.Get<Slider>("Canvas/Setting/BGM/Slider").value);
		Play.Run("slide Canvas/Setting/BGM/Slider 0.4", "slide Canvas/Setting/SE/Slider 0.2", "tap Canvas/Setting/Close");
		Assert.Equal(0.4f, Play.Bgm.volume, 3);
		Assert.All(Play.Field<AudioSource[]>(Play.Get<SoundManager>("SoundManager"), "seSource"), se => Assert.Equal(0.2f, se.volume, 3));
		// Play points persistentDataPath at a fresh temp folder, so the file holds only this run's
		// saves; the entry is found by its key hashed with Extensions.Encryptor.SHA1, and its
		// tab-separated value decrypts to 0.4.
		string saved = File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"));
		string line = saved.Split('\n').First(l => l.StartsWith(Extensions.Encryptor.SHA1("bgmVolume")));
		Assert.Equal("0.4", Extensions.Encryptor.DecryptStringToBase64(line.Split('\t')[1].Trim()));
	}
}
