// Stand-in of the Utage visual-novel engine (a plain stand-in). AdvEngine plays labels of the scenario
// book Resources/Scenario.tsv (Command, Arg1, Arg2, WindowType, Text; "*label" starts a scenario):
// a text line prints "[window] text" and waits for Page.InputSendMessage(); Param sets name=value;
// SendMessage calls OnDoCommand, then OnWait each frame while IsWait, on SendMessageTarget; Jump goes
// to a label; the label's end sets IsEndScenario. Parameters come from Resources/Param.tsv
// (Label, Type, Value) and keep the sheet's types.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Utage
{
	public class AdvEngine : MonoBehaviour
	{
		public GameObject SendMessageTarget;

		public AdvParamManager Param { get; private set; }
		public AdvDataManager DataManager { get; private set; }
		public AdvSoundManager SoundManager { get; private set; }
		public AdvConfig Config { get; private set; }
		public AdvBacklogManager BacklogManager { get; private set; }
		public AdvPage Page { get; private set; }
		public bool IsEndScenario { get; private set; }

		int pc = -1;
		bool waitInput;
		AdvCommandSendMessage message;

		void Awake()
		{
			Param = new AdvParamManager(Resources.Load<TextAsset>("Param").text);
			DataManager = new AdvDataManager(Resources.Load<TextAsset>("Scenario").text);
			SoundManager = new AdvSoundManager();
			Config = new AdvConfig();
			BacklogManager = new AdvBacklogManager();
			Page = new AdvPage(this);
		}

		public void JumpScenario(string label)
		{
			if (!DataManager.labels.ContainsKey(label)) {
				Debug.LogError("Utage: no scenario label " + label);
				return;
			}
			pc = DataManager.labels[label];
			IsEndScenario = waitInput = false;
			message = null;
		}

		internal void Input()
		{
			var ui = GetComponent<AdvUiManager>();
			if (ui != null && ui.Status == AdvUiManager.ScreenStatus.Hide) {
				ui.Status = AdvUiManager.ScreenStatus.Active;
				return;
			}
			waitInput = false;
		}

		void Update()
		{
			if (pc < 0 || IsEndScenario || waitInput) return;
			if (message != null) {
				SendMessageTarget.SendMessage("OnWait", message);
				if (message.IsWait) return;
				message = null;
			}
			while (pc < DataManager.rows.Count && !DataManager.rows[pc][0].StartsWith("*")) {
				string[] row = DataManager.rows[pc++];
				switch (row[0]) {
				case "":
					string window = string.IsNullOrEmpty(row[3]) ? "MessageWindow" : row[3];
					Debug.Log("[" + window + "] " + row[4]);
					waitInput = true;
					var windows = GetComponent<AdvMessageWindowManager>();
					if (windows != null) windows.Show(window, row[4]);
					return;
				case "Param":
					int eq = row[1].IndexOf('=');
					Param.TrySetParameter(row[1].Substring(0, eq), row[1].Substring(eq + 1));
					break;
				case "Jump":
					pc = DataManager.labels[row[1]];
					break;
				case "SendMessage":
					message = new AdvCommandSendMessage { Name = row[1] };
					SendMessageTarget.SendMessage("OnDoCommand", message);
					SendMessageTarget.SendMessage("OnWait", message);
					if (message.IsWait) return;
					message = null;
					break;
				}
			}
			IsEndScenario = true;
		}
	}

	public class AdvParamManager
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();

		internal AdvParamManager(string sheet)
		{
			foreach (var row in sheet.Split('\n').Skip(1).Select(l => l.TrimEnd('\r').Split('\t')).Where(r => r.Length >= 3)) {
				Type type = row[1] == "Bool" ? typeof(bool) : row[1] == "Int" ? typeof(int) : row[1] == "Float" ? typeof(float) : typeof(string);
				values[row[0]] = Convert.ChangeType(row[2], type, CultureInfo.InvariantCulture);
			}
		}

		public object GetParameter(string name)
		{
			object value;
			return values.TryGetValue(name, out value) ? value : null;
		}

		public bool TrySetParameter(string name, object value)
		{
			if (!values.ContainsKey(name)) return false;
			values[name] = Convert.ChangeType(value, values[name].GetType(), CultureInfo.InvariantCulture);
			return true;
		}
	}

	public class AdvDataManager
	{
		internal readonly List<string[]> rows = new List<string[]>();
		internal readonly Dictionary<string, int> labels = new Dictionary<string, int>();

		internal AdvDataManager(string book)
		{
			foreach (var line in book.Split('\n').Skip(1).Select(l => l.TrimEnd('\r')).Where(l => l.Trim().Length > 0)) {
				var row = line.Split('\t').Concat(Enumerable.Repeat("", 5)).Take(5).ToArray();
				if (row[0].StartsWith("*")) labels[row[0].Substring(1)] = rows.Count + 1;
				rows.Add(row);
			}
		}

		public List<string> GetSceneLabels() { return labels.Keys.ToList(); }
	}

	public class AdvSoundManager
	{
		public float BgmVolume { get; set; }
		public float SeVolume { get; set; }
	}

	public class AdvConfig
	{
		public float MessageSpeed { get; set; }
		public float MessageWindowTransparency { get; set; }
	}

	public class AdvBacklogManager
	{
		public int MaxLog { get; set; } = 10;
	}

	public class AdvPage
	{
		readonly AdvEngine engine;
		internal AdvPage(AdvEngine engine) { this.engine = engine; }
		public void InputSendMessage() { engine.Input(); }
	}

	public class AdvCommandSendMessage
	{
		public string Name { get; internal set; }
		public bool IsWait { get; set; }
	}

	public class AdvUiManager : MonoBehaviour
	{
		public enum ScreenStatus { Active, Hide }

		public ScreenStatus Status { get; set; }
	}

	public class AdvMessageWindow
	{
		public string Name { get; internal set; }
	}

	// The windows are the scene objects named by WindowType; the current one is shown with its text.
	public class AdvMessageWindowManager : MonoBehaviour
	{
		[SerializeField] GameObject[] windows;

		public UnityEvent<AdvMessageWindowManager> OnChangeCurrentWindow = new UnityEvent<AdvMessageWindowManager>();
		public UnityEvent<AdvMessageWindowManager> OnTextChange = new UnityEvent<AdvMessageWindowManager>();

		public AdvMessageWindow CurrentWindow { get; private set; }
		public Dictionary<string, AdvMessageWindow> ActiveWindows { get; } = new Dictionary<string, AdvMessageWindow>();
		public AdvEngine Engine { get { return GetComponent<AdvEngine>(); } }

		internal void Show(string name, string text)
		{
			GameObject window = windows.FirstOrDefault(w => w.name == name);
			if (CurrentWindow == null || CurrentWindow.Name != name) {
				CurrentWindow = new AdvMessageWindow { Name = name };
				ActiveWindows.Clear();
				ActiveWindows[name] = CurrentWindow;
				foreach (var w in windows) w.SetActive(w == window);
				OnChangeCurrentWindow.Invoke(this);
			}
			Transform textObject = window == null ? null : window.transform.Find("Text");
			if (textObject != null) textObject.GetComponent<Text>().text = text;
			OnTextChange.Invoke(this);
		}
	}
}
