// Stand-in of the editor's scenes: one builder per scene makes the objects that the scripts look up
// or are given in fields, sets the serialized fields as the editor would, and wires each button to
// the public handler it is for. No art: sprites and clips are blank placeholders.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utage;

namespace Player
{
	static class Scenes
	{
		static readonly Dictionary<string, Action> builders = new Dictionary<string, Action> {
			{ "Boot", Boot }, { "Title", Title }, { "Home", Home }, { "CharaSelect", CharaSelect },
			{ "CharaProgress", CharaProgress }, { "Debug", DebugScene }, { "Scenario", () => Scenario(false) },
			{ "ScenarioLine", () => Scenario(true) }, { "Job", Job },
		};

		internal static bool Build(string name)
		{
			if (!builders.ContainsKey(name)) return false;
			builders[name]();
			return true;
		}

		#region helpers
		static GameObject Obj(string path)
		{
			string[] parts = path.Split('/');
			GameObject go = Loop.roots.LastOrDefault(r => r.name == parts[0] && !r.keep) ?? new GameObject(parts[0], typeof(RectTransform));
			foreach (var part in parts.Skip(1)) {
				Transform child = go.transform.Find(part);
				if (child == null) {
					child = new GameObject(part, typeof(RectTransform)).transform;
					child.SetParent(go.transform, false);
				}
				go = child.gameObject;
			}
			return go;
		}

		static T Add<T>(string path) where T : Component { return Obj(path).GetComponent<T>() ?? Obj(path).AddComponent<T>(); }

		static Text Text(string path, string text = "")
		{
			var t = Add<Text>(path);
			t.text = text;
			return t;
		}

		static Button Button(string path, UnityAction onClick, string label = null)
		{
			var b = Add<Button>(path);
			if (onClick != null) b.onClick.AddListener(onClick);
			if (label != null) Text(path + "/Text", label);
			return b;
		}

		/// <summary>
		/// The object is deactivated only after it and its children were built, so their components
		/// were added while active. In a Unity scene saved with the object inactive, Awake on those
		/// components waits until the object is first activated.
		/// </summary>
		static GameObject Hidden(string path)
		{
			var go = Obj(path);
			go.SetActive(false);
			return go;
		}

		static void Set(object target, string field, object value)
		{
			// Unity's editor assigns only serializable fields (public or marked SerializeField).
			// This sets any instance field with that name, public or private. A name the type
			// lacks makes GetField give null, so SetValue throws.
			target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
		}

		/// <summary>
		/// Unity's Sprite and AudioClip have no public constructors: they come from assets or from
		/// Sprite.Create and AudioClip.Create. These named blanks exist only in this stub.
		/// </summary>
		static Sprite[] Sprites(string name, int count) { return Enumerable.Range(0, count).Select(i => new Sprite(name + i)).ToArray(); }
		static AudioClip[] Clips(params string[] names) { return names.Select(n => new AudioClip(n)).ToArray(); }
		static Character[] Characters(params string[] ids) { return ids.Select(id => Resources.Load<Character>("Characters/" + id)).ToArray(); }

		// A scroll list with its slider, linked by SliderScroll, and a close button.
		static void List(string path, UnityAction close)
		{
			var slider = Add<Slider>(path + "/Slider");
			Add<ScrollRect>(path + "/Panel");
			Set(Add<SliderScroll>(path + "/Panel"), "slider", slider);
			Button(path + "/Close", close, "閉じる");
		}
		#endregion

		static void Boot()
		{
			var sound = Add<SoundManager>("SoundManager");
			Set(sound, "bgm", Clips("Title", "Home", "Job", "Ending"));
			Set(sound, "se", Clips("Button", "Cancel", "Close", "JobNormal", "JobGood", "JobStart", "IronFall", "Brush", "Break", "IronRotate", "CleanUp"));
			Add<AdManager>("AdManager");
			// The components here are added one after another. In Unity, AddComponent runs Awake
			// at once, before Set can fill the fields. In a scene loaded from the editor,
			// serialized fields are in place before Awake runs.
			Add<BootGame>("BootGame");
		}

		static void Title()
		{
			var c = Add<TitleSceneController>("Title");
			Set(Add<Singleton>("EventSystem"), "identify", "EventSystem");
			Add<ProgressLabel>("Canvas/ProgressLabel").gameObject.AddComponent<Text>();
			Button("Canvas/NewGame", () => c.ShowNewGameConfirm(true), "はじめから");
			Set(c, "continueBtn", Button("Canvas/Continue", c.ContinueGame, "つづきから").gameObject);
			Set(c, "version", Text("Canvas/Version"));
			Set(c, "debug", Button("Canvas/Debug", null, "Debug"));
			Set(c, "titleBG", Add<Image>("Canvas/BG"));
			Set(c, "title2", new Sprite("title2"));
			Text("Canvas/ConfirmDialog/Text", "データを消して最初から始めますか？");
			Button("Canvas/ConfirmDialog/Cancel", () => c.ShowNewGameConfirm(false), "いいえ");
			Button("Canvas/ConfirmDialog/OK", c.NewGame, "はい");
			Set(c, "confirmDialog", Obj("Canvas/ConfirmDialog"));
			Add<Image>("Canvas/Credit");
			Set(c, "creditTexts", Enumerable.Range(1, 3).Select(i => Text("Canvas/Credit/Text" + i, "クレジット " + i).gameObject).ToArray());
			Button("Canvas/Credit/Close", c.CloseCredit, "閉じる");
			Set(c, "creditPanel", Obj("Canvas/Credit"));
			Add<Image>("Canvas/Mask").color = new Color(0, 0, 0, 1);
			Set(c, "mask", Hidden("Canvas/Mask"));
		}

		static void Home()
		{
			var engine = Add<AdvEngine>("Home");
			var map = Add<MapController>("Home");
			var home = Add<HomeSceneController>("Home");
			var characters = Characters("mei", "chacha", "meguri", "ririka", "gorosuke");
			Add<Canvas>("Canvas");
			Add<CanvasScaler>("Canvas");
			Add<ProgressLabel>("Canvas/ProgressLabel").gameObject.AddComponent<Text>();
			Add<Image>("Canvas/Footer/Chara");
			Button("Canvas/Footer/Chara", home.ShowCharacterList);
			Hidden("Canvas/Footer/Chara/Heart");
			Button("Canvas/Footer/Mission", home.ShowMission, "ミッション");
			Obj("Canvas/Footer/Mission/Badge");
			Button("Canvas/Footer/Help", home.ShowHelp, "ヘルプ");
			Button("Canvas/Footer/Setting", home.ShowSetting, "設定");
			UnityAction close = () => home.HideWindow(true);

			foreach (var place in new[] { "room", "arcade", "road", "park", "tearoom" }) Button("Canvas/Map/" + place, () => map.OnSelectPlace(place), place);
			Button("Canvas/Map/ShowSchool", map.ShowSchoolPanel, "学校");
			foreach (var place in new[] { "school", "classroom", "rooftop" }) Button("Canvas/School/" + place, () => map.OnSelectPlace(place), place);
			Button("Canvas/School/Close", map.CloseSchoolPanel, "閉じる");
			Text("Canvas/PlaceConfirm/Text", "<place>に行きますか？");
			Add<ParticleSystem>("Canvas/PlaceConfirm/Notify");
			var go = Button("Canvas/PlaceConfirm/OK", null, "行く");
			go.onClick.AddListener(() => map.GotoSelectedPlace(go.gameObject));
			Button("Canvas/PlaceConfirm/Cancel", map.CloseConfirmPanel, "やめる");

			foreach (var chara in characters) {
				string path = "Canvas/CharaList/Panel/Content/" + chara.id;
				Button(path, null, chara.name);
				Button(path + "/Select", null, "プロフィール");
				Add<Image>(path + "/BarBack/Bar");
				if (chara.id != "gorosuke") Add<Image>(path + "/Status");
				Obj("Canvas/CharaProfile/Base/" + chara.id);
			}
			List("Canvas/CharaList", close);
			Text("Canvas/CharaProfile/CaptionBack/Name");
			Text("Canvas/CharaProfile/Profile/Age");
			Text("Canvas/CharaProfile/Profile/Text");
			Button("Canvas/CharaProfile/Album", home.ShowCharacterAlbum, "アルバム");
			Button("Canvas/CharaProfile/Close", close, "閉じる");

			Text("Canvas/CharaAlbum/CaptionBack/Name");
			Obj("Canvas/CharaAlbum/Panel/Content/Part1");
			Obj("Canvas/CharaAlbum/Panel/Content/Part2");
			for (int i = 1; i <= 4; i++) {
				int chapter = i;
				Button("Canvas/CharaAlbum/Panel/Content/Chapter" + i, () => home.ToggleChapterLabels(chapter), "第" + i + "章");
			}
			Button("Canvas/CharaAlbum/Panel/Content/Button", null, "");
			Text("Canvas/CharaAlbum/Confirm/Text", "「<name>」を見ますか？");
			Button("Canvas/CharaAlbum/Confirm/OK", home.ConfirmAlbum, "見る");
			Button("Canvas/CharaAlbum/Confirm/Cancel", home.CancelAlbum, "やめる");
			Text("Canvas/CharaAlbum/CompRate/Text");
			List("Canvas/CharaAlbum", close);

			Text("Canvas/MissionList/Panel/Content/Item/Text");
			Text("Canvas/MissionList/Panel/Content/Item2/Progress1");
			Obj("Canvas/MissionList/Panel/Content/Item2/Check");
			Text("Canvas/MissionList/Panel/Content/Item2/Progress2");
			List("Canvas/MissionList", close);

			var paragraphs = new GameObject[3];
			for (int i = 0; i < paragraphs.Length; i++) {
				int index = i;
				Button("Canvas/Help/Panel/Content/Head" + (i + 1), () => home.ShowHelpParagraph(index), "ヘルプ " + (i + 1));
				paragraphs[i] = Text("Canvas/Help/Panel/Content/Paragraph" + (i + 1), "ヘルプの説明 " + (i + 1)).gameObject;
			}
			List("Canvas/Help", close);
			Add<Slider>("Canvas/Setting/BGM/Slider").onValueChanged.AddListener(home.OnBgmVolumeChange);
			Add<Slider>("Canvas/Setting/SE/Slider").onValueChanged.AddListener(home.OnSeVolumeChange);
			Button("Canvas/Setting/Close", () => {
				home.FlushVolumeSetting();
				home.HideWindow(true);
			}, "閉じる");

			Set(home, "debugButton", Button("Canvas/Debug", null, "Debug"));
			Set(home, "canvas", Obj("Canvas").transform);
			Set(home, "footerMenu", Obj("Canvas/Footer"));
			foreach (var field in new[] { "charaList", "charaProfile", "charaAlbum", "missionList", "help", "setting" })
				Set(home, field, Obj("Canvas/" + char.ToUpper(field[0]) + field.Substring(1)).transform);
			Set(home, "characters", characters);
			Set(home, "info", Resources.Load<ScenarioInfo>("routing"));
			Set(home, "charaIcons", Sprites("charaIcon", 4));
			Set(home, "charaStatusSprites", Sprites("status", 3));
			Set(home, "progressBarSprites", Sprites("bar", 3));
			Set(home, "helpParagraph", paragraphs);
			Set(map, "engine", engine);
			Set(map, "mapPanel", Obj("Canvas/Map").transform);
			Set(map, "schoolPanel", Obj("Canvas/School"));
			Set(map, "confirmPanel", Obj("Canvas/PlaceConfirm"));
		}

		static void CharaSelect()
		{
			var c = Add<CharaSelectSceneController>("CharaSelect");
			var characters = Characters("mei", "chacha", "meguri", "ririka");
			Hidden("Canvas/Characters").AddComponent<Text>().text = "誰のお話を読みますか？";
			foreach (var chara in characters) {
				Button("Canvas/CharacterPanel/" + chara.id, null, chara.name);
				Obj("Canvas/CharacterPanel/" + chara.id + "/clear");
				Obj("Canvas/Confirm/Chara/" + chara.id);
				Obj("Canvas/Confirm/Rubies/" + chara.id);
			}
			Text("Canvas/Confirm/Name");
			Text("Canvas/Confirm/Profile/Age");
			Text("Canvas/Confirm/Profile/Text");
			Add<Image>("Canvas/Confirm/BarBack/Bar");
			Add<Image>("Canvas/Confirm/Status");
			Button("Canvas/Confirm/OK", c.OnDecide, "決定");
			Button("Canvas/Confirm/Cancel", c.OnCancel, "もどる");
			Set(c, "characters", characters);
			Set(c, "characterPanel", Obj("Canvas/CharacterPanel"));
			Set(c, "canvas", Add<Canvas>("Canvas"));
			Set(c, "confirmDialog", Obj("Canvas/Confirm"));
			Set(c, "charaStatusSprites", Sprites("status", 3));
			Set(c, "progressBarSprites", Sprites("bar", 3));
		}

		static void CharaProgress()
		{
			var c = Add<CharaProgressController>("CharaProgress");
			var characters = Characters("mei", "chacha", "meguri", "ririka", "gorosuke");
			foreach (var chara in characters) {
				Text("ProgressCanvas/Content/" + chara.id + "/Name", chara.name);
				Add<Image>("ProgressCanvas/Content/" + chara.id + "/BarBack/Bar");
				Add<Image>("ProgressCanvas/Content/" + chara.id + "/Status");
			}
			Button("ProgressCanvas/Finish", c.Finish, "次へ");
			Set(c, "content", Obj("ProgressCanvas/Content").transform);
			Set(c, "characters", characters);
			Set(c, "charaStatusSprites", Sprites("status", 3));
			Set(c, "progressBarSprites", Sprites("bar", 3));
		}

		static void DebugScene()
		{
			var c = Add<DebugSceneController>("Debug");
			Button("Canvas/ScenarioCheck/Panel/Content/Button", null, "");
			Add<Scrollbar>("Canvas/ScenarioCheck/Scrollbar");
			foreach (var f in new[] { "JobCheck", "AdCheck", "InitAll", "InitItem", "InitAlbum", "CompleteAlbum", "D-2-1", "BeforeClear", "ViewCredit", "DisableDebug" })
				Button("Canvas/FunctionList/Panel/Content/" + f + "/Button", null, f);
			Add<Scrollbar>("Canvas/FunctionList/Scrollbar");
			Button("Canvas/Back", c.Back, "もどる");
			Set(c, "engine", Add<AdvEngine>("AdvEngine"));
			Set(c, "scenarioCheck", Obj("Canvas/ScenarioCheck").transform);
			Set(c, "functionList", Obj("Canvas/FunctionList").transform);
		}

		static void Scenario(bool line)
		{
			var c = Add<ScenarioSceneController>("Scenario");
			var engine = Add<AdvEngine>("AdvEngine");
			var windows = Add<AdvMessageWindowManager>("AdvEngine");
			var ui = Add<AdvUiManager>("AdvEngine");
			engine.SendMessageTarget = c.gameObject;
			Button("Canvas/Tap", c.OnTap);
			GameObject[] windowObjects;
			if (line) {
				const string holder = "Canvas/Scroll/Content/";
				windowObjects = new[] { "MessageWindowLeft", "MessageWindowRight", "MonoLogue" }.Select(w => Text(holder + w + "/Text").transform.parent.gameObject).ToArray();
				Add<Image>(holder + "MessageWindowLeft/RootChildren/Icon");
				Set(c, "isLineView", true);
				Set(c, "windowHolder", Obj("Canvas/Scroll/Content").transform);
				Set(c, "scroll", Add<ScrollRect>("Canvas/Scroll"));
				Set(c, "blankItem", Obj(holder + "Blank"));
				Set(c, "monoLogueBG", Obj(holder + "MonoLogueBG"));
				Set(c, "targetCharaSprites", Sprites("lineIcon", 3));
				windows.OnTextChange.AddListener(c.OnTextChange);
			} else {
				windowObjects = new[] { "MessageWindow", "MessageWindowFullTextFade" }.Select(w => Text("Canvas/" + w + "/Text").transform.parent.gameObject).ToArray();
				Set(c, "fadeInTarget", Text("Canvas/MessageWindowFullTextFade/Text"));
				Set(c, "fadeInWaitImages", new[] { Add<Image>("Canvas/MessageWindowFullTextFade/WaitIcon") });
				windows.OnTextChange.AddListener(c.OnCheckTextFadeInWindow);
				windows.OnTextChange.AddListener(c.TextFadeIn);
			}
			Set(windows, "windows", windowObjects);

			Button("Canvas/MenuPanel/Panel/End", c.ExitForAlbum, "おわる");
			Button("Canvas/MenuPanel/Panel/Log", null, "ログ");
			var hide = Button("Canvas/MenuPanel/Panel/Hide", null, "隠す");
			Button("Canvas/MenuPanel/MenuButton", null, "メニュー");
			var menu = Add<MenuPanel>("Canvas/MenuPanel");
			hide.onClick.AddListener(() => {
				menu.HideMenu();
				ui.Status = AdvUiManager.ScreenStatus.Hide;
			});
			if (!line) windows.OnChangeCurrentWindow.AddListener(menu.OnChangeWindow);
			Set(menu, "targetWindow", windowObjects[0]);
			Set(menu, "hideTargets", new[] { Obj("Canvas/Mission") });
			Set(menu, "advUiManager", ui);

			Text("Canvas/EndingConfirm/Text", "このエンディングに進みますか？");
			Button("Canvas/EndingConfirm/Decide", c.OnEndingDecide, "進む");
			Button("Canvas/EndingConfirm/Cancel", c.OnEndingCancel, "選び直す");
			Set(c, "endingConfirm", Hidden("Canvas/EndingConfirm"));
			var card = Add<Image>("LoadingCanvas/DummyLoading");
			Button("LoadingCanvas/DummyLoading", c.ShowAd);
			Obj("LoadingCanvas/DummyLoading/TapArea");
			card.gameObject.SetActive(false);
			Set(c, "dummyLoadingImage", card);
			Set(c, "noAdSprite", new Sprite("noAd", 3.2f, 1.8f));
			Set(c, "engine", engine);
			Set(c, "edgeCanvas", Add<Canvas>("EdgeCanvas"));
			Set(c, "mission", Obj("Canvas/Mission"));
		}

		static void Job()
		{
			var c = Add<JobSceneController>("Job");
			var camera = Obj("Main Camera");
			camera.tag = "MainCamera";
			camera.AddComponent<Camera>();
			var tasks = new GameObject[5];
			for (int i = 0; i < tasks.Length; i++) {
				string task = "Tasks/Task" + (i + 1);
				tasks[i] = Obj(task);
				Add<SpriteRenderer>(task + "/legs");
				Add<IronBall>(task + "/IronBall");
				Add<Collider>(task + "/IronBall");
				for (int hp = 1; hp <= 2; hp++) {
					var dirt = Obj(task + "/IronBall/Dirt" + hp);
					dirt.tag = "Dirt";
					dirt.AddComponent<Collider>();
					Set(dirt.AddComponent<Dirt>(), "hp", hp);
				}
			}
			var explains = new GameObject[3];
			for (int i = 0; i < explains.Length; i++) {
				string path = "Canvas/Explain" + (i + 1);
				explains[i] = Text(path + "/Text", "お仕事の説明 " + (i + 1)).transform.parent.gameObject;
				if (i < explains.Length - 1) Button(path + "/Next", c.ShowNextExplain, "次へ");
				else Button(path + "/Start", c.CloseExplain, "はじめる");
			}
			Text("Canvas/ContinueConfirm/Text", "C個洗いました。あとR個です。続けますか？");
			Button("Canvas/ContinueConfirm/Continue", c.ContinueGame, "続ける");
			Button("Canvas/ContinueConfirm/Finish", c.Clear, "やめる");
			Text("Canvas/FinishConfirm/Text", "<grade>鉄球をもらって終わりますか？");
			Button("Canvas/FinishConfirm/OK", c.DecideFinishConfirm, "はい");
			Button("Canvas/FinishConfirm/Cancel", c.CancelFinishConfirm, "いいえ");
			Button("Canvas/DebugPanel/Clean", c.CleanDebug, "Clean");
			Text("Canvas/ItemGain/Text", "<name>を手に入れた！");
			Text("Canvas/Loading", "Loading...");
			Set(c, "tasks", tasks);
			Set(c, "legsSprites", Sprites("legs", 3));
			Set(c, "loading", Obj("Canvas/Loading"));
			Set(c, "continueConfirm", Obj("Canvas/ContinueConfirm"));
			Set(c, "finishConfirm", Obj("Canvas/FinishConfirm"));
			Set(c, "debugPanel", Obj("Canvas/DebugPanel"));
			Set(c, "itemGain", Obj("Canvas/ItemGain"));
			Set(c, "explains", explains);
			Set(c, "cleanessBg", Obj("Canvas/Cleaness"));
			Set(c, "cleaness", Text("Canvas/Cleaness/Text"));
			Set(c, "pedestal", Obj("Pedestal"));
			Set(c, "cleanEffect", Add<Animator>("CleanEffect"));
			Set(c, "cleanCountText", Text("Canvas/CleanCount"));
		}
	}
}
