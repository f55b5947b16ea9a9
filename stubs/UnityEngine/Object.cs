// Stand-in of UnityEngine's object model: Object with Unity's "fake null", GameObject, Component,
// Behaviour, MonoBehaviour (lifecycle and coroutines run by Loop), ScriptableObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		string objectName = "";
		internal bool destroyed;

		public string name { get { return objectName; } set { objectName = value; } }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = (object)a == null || a.destroyed, bNull = (object)b == null || b.destroyed;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return o != null; }
		public override bool Equals(object o) { return ReferenceEquals(this, o) || (o == null && destroyed); }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name; }

		/// <summary>
		/// Takes effect at once in this stub, while Unity's Destroy waits until after the current
		/// Update loop and only DestroyImmediate acts at once.
		/// </summary>
		public static void Destroy(Object o) { Loop.Destroy(o); }
		public static void DestroyImmediate(Object o) { Loop.Destroy(o); }
		public static void DestroyObject(Object o) { Loop.Destroy(o); }

		public static void DontDestroyOnLoad(Object o)
		{
			// Marks the root of any object as kept here, while Unity takes only a root GameObject
			// or a component on one and warns otherwise.
			GameObject go = o as GameObject ?? ((Component)o).gameObject;
			go.transform.root.gameObject.keep = true;
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			GameObject go = original as GameObject ?? ((Component)(Object)original).gameObject;
			GameObject copy = Loop.Clone(go);
			return original is GameObject ? (T)(Object)copy : (T)(Object)copy.GetComponent(original.GetType());
		}

		internal Object CloneRaw() { return (Object)MemberwiseClone(); }
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

		public static ScriptableObject CreateInstance(Type type)
		{
			// No Awake or OnEnable is called here, while Unity calls both when it creates a
			// ScriptableObject.
			var o = (ScriptableObject)Activator.CreateInstance(type, true);
			JsonUtility.FillDefaults(o);
			return o;
		}
	}

	public class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool keep;
		bool active = true;

		public string tag = "Untagged";
		public Transform transform { get; private set; }
		public GameObject gameObject { get { return this; } }

		public GameObject(string name, params Type[] types)
		{
			this.name = name;
			transform = types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
			Attach(transform);
			Loop.roots.Add(this);
			foreach (var t in types.Where(t => t != typeof(RectTransform))) AddComponent(t);
		}

		void Attach(Component c)
		{
			c.gameObject = this;
			components.Add(c);
		}

		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		public void SetActive(bool value)
		{
			if (active == value) return;
			bool was = activeInHierarchy;
			active = value;
			if (!was && activeInHierarchy) Loop.Activated(this);
			if (was && !activeInHierarchy) Loop.Deactivated(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			if (c is MonoBehaviour mb) Loop.Register(mb);
			return c;
		}

		internal void AddCopy(Component c)
		{
			if (c is Transform t) transform = t;
			Attach(c);
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed); }
		public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>().FirstOrDefault(); }

		public T[] GetComponentsInChildren<T>()
		{
			if (!activeInHierarchy) return new T[0];
			var list = components.OfType<T>().ToList();
			foreach (Transform child in transform) list.AddRange(child.gameObject.GetComponentsInChildren<T>());
			return list.ToArray();
		}

		public void SendMessage(string methodName, object value)
		{
			// Nothing is logged here when no component has the method, unlike Unity's default
			// RequireReceiver option, which logs an error.
			foreach (var mb in components.OfType<MonoBehaviour>().ToList()) {
				MethodInfo m = mb.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (m != null) m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { value });
			}
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
		public new string name { get { return gameObject.name; } set { gameObject.name = value; } }

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
	}

	public class Behaviour : Component
	{
		/// <summary>
		/// A plain field here, so changing it calls no OnEnable or OnDisable, which Unity's enabled
		/// property would.
		/// </summary>
		public bool enabled = true;
	}

	public class Coroutine
	{
		internal IEnumerator routine;
		internal float resumeTime;
		internal int resumeFrame;
	}

	public class WaitForSeconds
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;
		internal List<Coroutine> coroutines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy) {
				Debug.LogWarning("Coroutine couldn't be started because " + name + " is inactive");
				return null;
			}
			var co = new Coroutine { routine = routine };
			coroutines.Add(co);
			Loop.Step(this, co);
			return co;
		}

		public void StopCoroutine(IEnumerator routine) { coroutines.RemoveAll(c => c.routine == routine); }
	}
}
