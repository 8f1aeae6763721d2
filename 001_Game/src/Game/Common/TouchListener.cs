using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Common
{
	/// <summary>
	/// Reports the phases of a touch (the pointer's button 0) to its handlers.
	/// </summary>
	public class TouchListener : MonoBehaviour
	{
		private static readonly List<TouchListener> s_disabledListeners = new List<TouchListener> ();

		private bool m_touchEnabled = true;
		private bool m_useWorldPoint;
		private Action<Vector2> m_onTouchBegan;
		private Action<Vector2> m_onTouchMoved;
		private Action<Vector2> m_onTouchEnded;
		private Action<Vector2> m_onTouchCanceled;

		public static TouchListener Build (string name)
		{
			return new GameObject (name).AddComponent<TouchListener> ();
		}

		/// <summary>
		/// Gives the touches back to every listener that DisabledTouch turned off.
		/// </summary>
		public static void EnabledTouches ()
		{
			foreach (TouchListener listener in s_disabledListeners) {
				listener.m_touchEnabled = true;
			}
			s_disabledListeners.Clear ();
		}

		public void UseWorldPoint ()
		{
			m_useWorldPoint = true;
		}

		public Action<Vector2> SetTouchBegan {
			set { m_onTouchBegan = value; }
		}

		public Action<Vector2> SetTouchMoved {
			set { m_onTouchMoved = value; }
		}

		public Action<Vector2> SetTouchEnded {
			set { m_onTouchEnded = value; }
		}

		public Action<Vector2> SetTouchCanceled {
			set { m_onTouchCanceled = value; }
		}

		/// <summary>
		/// Reads the pointer each frame. In this build the world point is the screen point (no
		/// camera turns one into the other), so UseWorldPoint changes nothing.
		/// </summary>
		private void Update ()
		{
			if (!m_touchEnabled) {
				return;
			}
			Vector2 position = new Vector2 (Input.mousePosition.x, Input.mousePosition.y);
			if (Input.GetMouseButtonDown (0)) {
				MyMonoBehaviour.SafePerform (m_onTouchBegan, position);
			} else if (Input.GetMouseButton (0)) {
				MyMonoBehaviour.SafePerform (m_onTouchMoved, position);
			} else if (Input.GetMouseButtonUp (0)) {
				MyMonoBehaviour.SafePerform (m_onTouchEnded, position);
			}
		}

		public void DisabledTouch ()
		{
			m_touchEnabled = false;
			s_disabledListeners.Add (this);
		}

		public void EnabledTouch ()
		{
			m_touchEnabled = true;
		}
	}
}
