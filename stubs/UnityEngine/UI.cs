// Stand-in for the Unity engine: UnityEngine.UI, UnityEngine.Events and UnityEngine.EventSystems.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
	public abstract class UnityEventBase
	{
		readonly List<(GameObject target, string method, string argument)> persistent = new List<(GameObject, string, string)>();

		// A listener wired in a prefab: the public method by name on the components of target.
		internal void AddPersistent(GameObject target, string method, string argument)
		{
			persistent.Add((target, method, argument));
		}

		protected void InvokePersistent(object eventArgument, bool hasArgument)
		{
			foreach (var (target, method, argument) in persistent.ToArray())
			{
				if (target == null) continue;
				object value = argument ?? (hasArgument ? eventArgument : null);
				foreach (var c in target.components.ToArray())
				{
					var m = Host.FindMethod(c.GetType(), method, value == null ? 0 : 1, false);
					if (m != null) Host.Call(c, m, value);
				}
			}
		}
	}

	public class UnityEvent : UnityEventBase
	{
		public void Invoke()
		{
			InvokePersistent(null, false);
		}
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		public void Invoke(T0 arg0)
		{
			InvokePersistent(arg0, true);
		}
	}
}

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour { }

	public class PointerEventData
	{
		public Vector2 position { get; set; }
	}

	public interface IPointerUpHandler
	{
		void OnPointerUp(PointerEventData eventData);
	}

	public interface IPointerDownHandler
	{
		void OnPointerDown(PointerEventData eventData);
	}
}

namespace UnityEngine.UI
{
	public class Graphic : UIBehaviour
	{
		public Color color { get; set; } = Color.white;
	}

	public class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		string m_text = "";

		public virtual string text { get { return m_text; } set { m_text = value; } }
	}

	public class Image : MaskableGraphic
	{
		public Sprite sprite { get; set; }
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable { get; set; } = true;
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }

		float m_value;

		public float minValue { get; set; }
		public float maxValue { get; set; } = 1f;
		public SliderEvent onValueChanged { get; set; } = new SliderEvent();

		// Clamped to [minValue, maxValue]; a change invokes onValueChanged.
		public float value
		{
			get { return m_value; }
			set
			{
				float v = Mathf.Clamp(value, minValue, maxValue);
				if (v == m_value) return;
				m_value = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	public class Dropdown : Selectable
	{
		public class OptionData
		{
			public OptionData() { }
			public OptionData(string text) { this.text = text; }

			public string text { get; set; }
		}

		public class DropdownEvent : UnityEvent<int> { }

		int m_value;

		public List<OptionData> options { get; set; } = new List<OptionData>();
		public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

		public int value
		{
			get { return m_value; }
			set
			{
				// The value is stored as given, with no clamping; Unity's Dropdown clamps it to
				// the range of the options and refreshes the shown caption.
				if (value == m_value) return;
				m_value = value;
				onValueChanged.Invoke(value);
			}
		}

		/// <summary>
		/// Does nothing in this stub; in Unity it updates the caption text and image to the
		/// selected option.
		/// </summary>
		public void RefreshShownValue() { }
	}

	public class InputField : Selectable
	{
		public string text { get; set; } = "";
	}

	public class ScrollRect : UIBehaviour
	{
		public RectTransform content { get; set; }
		public float verticalNormalizedPosition { get; set; }
	}

	public class RectMask2D : UIBehaviour
	{
		public Rect canvasRect { get; set; }
	}
}
