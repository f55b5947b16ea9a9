// Stand-in of the Unity player's frame loop: Awake/Start/Update/OnDestroy, coroutines, destroying,
// Instantiate's deep copy and level loading at the end of the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
	internal static class Loop
	{
		internal static readonly List<GameObject> roots = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<KeyValuePair<string, bool>> loads = new List<KeyValuePair<string, bool>>();
		static bool building;

		// Builds a scene's objects by name; set by the player.
		internal static Func<string, bool> sceneBuilder;
		internal static Action<string> sceneLoaded;
		internal static int frameCount;

		static void Call(MonoBehaviour mb, string method)
		{
			MethodInfo m = mb.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (m == null) return;
			try {
				m.Invoke(mb, null);
			} catch (TargetInvocationException e) {
				Debug.LogError(mb.GetType().Name + "." + method + ": " + e.InnerException);
			}
		}

		internal static void Register(MonoBehaviour mb)
		{
			JsonUtility.FillDefaults(mb);
			behaviours.Add(mb);
			Awake(mb);
		}

		static void Awake(MonoBehaviour mb)
		{
			if (building || mb.awoken || mb.destroyed || !mb.gameObject.activeInHierarchy) return;
			mb.awoken = true;
			Call(mb, "Awake");
		}

		internal static void Activated(GameObject go)
		{
			foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>()) Awake(mb);
		}

		internal static void Deactivated(GameObject go)
		{
			foreach (var mb in Subtree(go).SelectMany(g => g.components).OfType<MonoBehaviour>()) mb.coroutines.Clear();
		}

		static IEnumerable<GameObject> Subtree(GameObject go)
		{
			yield return go;
			foreach (var child in go.transform.children.ToList())
				foreach (var g in Subtree(child.gameObject)) yield return g;
		}

		internal static IEnumerable<GameObject> All() { return roots.ToList().SelectMany(Subtree); }

		internal static void Destroy(Object o)
		{
			if (o == null) return;
			if (o is GameObject go) {
				foreach (Transform child in go.transform) Destroy(child.gameObject);
				foreach (var c in go.components.ToList()) Destroy(c);
				if (go.transform.parentTransform == null) roots.Remove(go); else go.transform.parentTransform.children.Remove(go.transform);
			} else if (o is Component c) {
				c.gameObject.components.Remove(c);
				if (c is MonoBehaviour mb) {
					mb.coroutines.Clear();
					behaviours.Remove(mb);
					if (mb.awoken) Call(mb, "OnDestroy");
				}
			}
			o.destroyed = true;
		}

		internal static GameObject Clone(GameObject original)
		{
			var map = new Dictionary<Object, Object>();
			GameObject copy = CopyTree(original, map);
			copy.transform.SetParent(null, true);
			foreach (var pair in map.Where(p => p.Value is Component).ToList()) Remap((Component)pair.Value, map);
			foreach (var mb in copy.GetComponentsInChildren<MonoBehaviour>()) {
				mb.awoken = mb.started = false;
				behaviours.Add(mb);
			}
			if (copy.activeSelf) Activated(copy);
			return copy;
		}

		static GameObject CopyTree(GameObject original, Dictionary<Object, Object> map)
		{
			var shell = (Transform)original.transform.CloneRaw();
			shell.children = new List<Transform>();
			var go = (GameObject)original.CloneRaw();
			go.components = new List<Component>();
			go.AddCopy(shell);
			go.keep = false;
			if (map.Count == 0) go.name += "(Clone)";
			map[original] = go;
			map[original.transform] = shell;
			foreach (var c in original.components.Where(c => !(c is Transform))) {
				// MemberwiseClone copies every field, non-serialized ones too, and leaves lists
				// and other plain objects shared with the original, while Unity's Instantiate
				// copies only serialized fields.
				var cc = (Component)c.CloneRaw();
				if (cc is MonoBehaviour mb) mb.coroutines = new List<Coroutine>();
				go.AddCopy(cc);
				map[c] = cc;
			}
			foreach (Transform child in original.transform) {
				GameObject childCopy = CopyTree(child.gameObject, map);
				childCopy.transform.parentTransform = shell;
				shell.children.Add(childCopy.transform);
			}
			return go;
		}

		// References inside the copied tree point at the copies; UnityEvents start empty, as in Unity.
		static void Remap(Component c, Dictionary<Object, Object> map)
		{
			for (Type type = c.GetType(); type != typeof(Component) && type != typeof(Behaviour) && type != typeof(MonoBehaviour) && type != typeof(Transform); type = type.BaseType) {
				foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					object v = f.GetValue(c);
					if (v is Object o && map.ContainsKey(o)) f.SetValue(c, map[o]);
					else if (v is UnityEventBase) f.SetValue(c, Activator.CreateInstance(v.GetType()));
					else if (v is Object[] arr) f.SetValue(c, arr.Select(e => e != null && map.ContainsKey(e) ? map[e] : e).ToArray().AsArrayOf(arr.GetType()));
				}
			}
		}

		internal static Array AsArrayOf(this object[] items, Type arrayType)
		{
			Array a = Array.CreateInstance(arrayType.GetElementType(), items.Length);
			Array.Copy(items, a, items.Length);
			return a;
		}

		internal static void Step(MonoBehaviour mb, Coroutine co)
		{
			if (co.routine.MoveNext()) {
				// Any yielded value but WaitForSeconds, such as a nested coroutine or
				// WaitForEndOfFrame, resumes next frame here, while Unity waits for it to finish
				// or for its condition.
				var wait = co.routine.Current as WaitForSeconds;
				co.resumeTime = wait == null ? 0 : Time.time + wait.seconds;
				co.resumeFrame = frameCount + 1;
			} else {
				mb.coroutines.Remove(co);
			}
		}

		static bool Live(MonoBehaviour mb) { return !mb.destroyed && mb.awoken && mb.enabled && mb.gameObject.activeInHierarchy; }

		internal static void Frame()
		{
			for (bool any = true; any;) {
				any = false;
				foreach (var mb in behaviours.ToList().Where(b => !b.started && Live(b))) {
					mb.started = any = true;
					Call(mb, "Start");
				}
			}
			// Only Start, Update and coroutines run here, while Unity also calls OnEnable,
			// OnDisable, FixedUpdate and LateUpdate.
			foreach (var mb in behaviours.ToList().Where(b => b.started && Live(b))) Call(mb, "Update");
			foreach (var mb in behaviours.ToList().Where(b => !b.destroyed && b.gameObject.activeInHierarchy)) {
				foreach (var co in mb.coroutines.ToList()) {
					if (!mb.coroutines.Contains(co) || co.resumeFrame > frameCount || Time.time < co.resumeTime) continue;
					Step(mb, co);
				}
			}
			Input.EndFrame();
			var pending = loads.ToList();
			loads.Clear();
			foreach (var load in pending) Build(load.Key, load.Value);
			frameCount++;
			Time.time += Time.deltaTime;
		}

		internal static void Load(string name, bool additive) { loads.Add(new KeyValuePair<string, bool>(name, additive)); }

		static void Build(string name, bool additive)
		{
			if (!additive) {
				foreach (var go in roots.Where(r => !r.keep).ToList()) Destroy(go);
				Application.loadedLevelName = name;
			}
			building = true;
			bool known;
			try {
				known = sceneBuilder(name);
			} finally {
				building = false;
			}
			if (!known) {
				Debug.LogError("Scene '" + name + "' couldn't be loaded");
				return;
			}
			foreach (var mb in behaviours.ToList()) Awake(mb);
			sceneLoaded?.Invoke(name);
		}

		// Ends every object, kept ones too, as when the player quits.
		internal static void Reset()
		{
			loads.Clear();
			foreach (var go in roots.ToList()) Destroy(go);
		}
	}
}
