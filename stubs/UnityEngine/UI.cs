// Stand-in of UnityEngine.UI and UnityEngine.Events: the UI components keep their state; the player
// clicks buttons and moves sliders, which raise their events.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase { }

	public class UnityEvent : UnityEventBase
	{
		readonly List<UnityAction> calls = new List<UnityAction>();
		public void AddListener(UnityAction call) { calls.Add(call); }
		public void Invoke() { foreach (var call in calls.ToArray()) call(); }
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) { calls.Add(call); }
		public void Invoke(T0 arg0) { foreach (var call in calls.ToArray()) call(arg0); }
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;

	public class Graphic : Behaviour
	{
		public Color color = Color.white;
		public bool raycastTarget = true;
		public RectTransform rectTransform { get { return transform as RectTransform; } }
	}

	public class Text : Graphic
	{
		public string text = "";
	}

	public class Image : Graphic
	{
		public Sprite sprite;
		float fill = 1f;
		public float fillAmount { get { return fill; } set { fill = Mathf.Clamp(value, 0f, 1f); } }
	}

	public class Selectable : Behaviour
	{
		public bool interactable = true;
	}

	public class Button : Selectable
	{
		public UnityEvent onClick = new UnityEvent();
	}

	public class Slider : Selectable
	{
		float current;
		public UnityEvent<float> onValueChanged = new UnityEvent<float>();

		public float value
		{
			get { return current; }
			set {
				// Clamped to 0..1 because this stub has no minValue or maxValue, while Unity
				// clamps to those, which default to 0 and 1.
				float v = Mathf.Clamp(value, 0f, 1f);
				if (v == current) return;
				current = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	public class Scrollbar : Selectable
	{
		public float value;
	}

	public class ScrollRect : Behaviour
	{
		float vertical = 1f;
		public UnityEvent<Vector2> onValueChanged = new UnityEvent<Vector2>();

		public float verticalNormalizedPosition
		{
			get { return vertical; }
			set {
				if (value == vertical) return;
				vertical = value;
				onValueChanged.Invoke(new Vector2(0, value));
			}
		}
	}

	public class CanvasScaler : Behaviour
	{
		public float referencePixelsPerUnit = 100f;
	}
}
