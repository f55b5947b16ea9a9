// Stand-in of the Unity player: starts at the Boot scene, then reads the player's typed commands
// from standard input; after each command the frame loop runs and what happened is printed.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
	public static class Program
	{
		/// <summary>
		/// Unity's player runs frames on its own clock. Here no frame passes while the program
		/// waits for a line: frames run only inside Game.Start and Game.Run.
		/// </summary>
		public static void Main(string[] args)
		{
			Game.Start();
			string line;
			while ((line = Console.ReadLine()) != null) {
				if (line.Trim().Length == 0) continue;
				Console.WriteLine("> " + line.Trim());
				if (!Game.Run(line)) break;
			}
		}
	}

	public static class Game
	{
		static bool loaded, held;

		// Ends whatever runs and opens the Boot scene, as a fresh start of the game.
		public static void Start()
		{
			Loop.Reset();
			Input.pointer = null;
			held = false;
			Loop.sceneBuilder = Scenes.Build;
			Loop.sceneLoaded = name => {
				loaded = true;
				Console.WriteLine("-- scene " + name);
			};
			Application.LoadLevel("Boot");
			Settle();
		}

		// Runs frames until a frame passes with no scene load, so a new scene has started.
		static void Settle()
		{
			do {
				loaded = false;
				Loop.Frame();
			} while (loaded);
		}

		static void Frames(float seconds)
		{
			for (int i = 0; i < Math.Round(seconds / Time.deltaTime); i++) Loop.Frame();
		}

		public static GameObject Find(string path)
		{
			string[] parts = path.Split(new[] { '/' }, 2);
			foreach (var root in Loop.roots.Where(r => r.name == parts[0]).Reverse().ToList()) {
				Transform t = parts.Length == 1 ? root.transform : root.transform.Find(parts[1]);
				if (t != null) return t.gameObject;
			}
			return null;
		}

		// Runs one typed command; false on quit.
		public static bool Run(string line)
		{
			string[] w = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			GameObject target = w.Length > 1 ? Find(w[1]) : null;
			if (w.Length > 1 && target == null && (w[0] == "tap" || w[0] == "slide" || w[0] == "press" || w[0] == "show")) {
				Console.WriteLine("no object " + w[1]);
				return true;
			}
			try {
				switch (w[0]) {
				case "tap":
					Button button = target.GetComponent<Button>();
					// A shown interstitial covers the screen: only its close button takes a tap.
					if (button == null || !button.enabled || !button.interactable || !target.activeInHierarchy || Find("Ad") != null && !w[1].StartsWith("Ad/")) {
						Console.WriteLine("cannot tap " + w[1]);
						return true;
					}
					button.onClick.Invoke();
					break;
				case "slide":
					target.GetComponent<Slider>().value = float.Parse(w[2], CultureInfo.InvariantCulture);
					break;
				case "press":
					Input.pointer = target;
					Input.down = !held;
					held = true;
					break;
				case "drag":
					Vector3 step = new Vector3(float.Parse(w[1], CultureInfo.InvariantCulture), float.Parse(w[2], CultureInfo.InvariantCulture), 0) * 0.2f;
					for (int i = 0; i < 5; i++) {
						Input.mousePosition += step;
						Loop.Frame();
					}
					break;
				case "release":
					Input.up = held;
					held = false;
					Loop.Frame();
					Input.pointer = null;
					break;
				case "wait":
					Frames(float.Parse(w[1], CultureInfo.InvariantCulture));
					break;
				case "load":
					Application.LoadLevel(w[1]);
					break;
				case "show":
					foreach (var root in target != null ? new[] { target } : Loop.roots.Where(r => !r.name.StartsWith("[")).ToArray()) Show(root, target != null ? w[1] : root.name);
					return true;
				case "quit":
					return false;
				default:
					Console.WriteLine("commands: tap PATH, slide PATH VALUE, press PATH, drag DX DY, release, wait SECONDS, load SCENE, show [PATH], quit");
					return true;
				}
			} catch (Exception e) {
				Debug.LogError(e);
			}
			Settle();
			return true;
		}

		static void Show(GameObject go, string path)
		{
			if (!go.activeInHierarchy) return;
			string line = path;
			var text = go.GetComponent<Text>();
			if (text != null) line += " \"" + text.text + "\"";
			var button = go.GetComponent<Button>();
			if (button != null) line += button.interactable ? " [button]" : " [button, disabled]";
			var image = go.GetComponent<Image>();
			if (image != null && image.fillAmount < 1f) line += " fill=" + image.fillAmount.ToString("0.00", CultureInfo.InvariantCulture);
			var slider = go.GetComponent<Slider>();
			if (slider != null) line += " slider=" + slider.value.ToString("0.00", CultureInfo.InvariantCulture);
			Console.WriteLine(line);
			foreach (Transform child in go.transform) Show(child.gameObject, path + "/" + child.name);
		}
	}
}
