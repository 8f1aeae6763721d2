using UnityEngine;
using UnityEngine.UI;

namespace Game.Common
{
	/// <summary>
	/// Fades the image's alpha from m_from to m_to over m_time seconds, then calls back.
	/// </summary>
	public class FadeInOut : MyMonoBehaviour
	{
		[SerializeField]
		private float m_from;
		[SerializeField]
		private float m_to;
		[SerializeField]
		private float m_time;

		private float m_elapsed;
		private Callback m_onComplete;

		public Callback SetOnComplete {
			set { m_onComplete = value; }
		}

		private void Update ()
		{
			if (m_elapsed >= m_time) {
				return;
			}
			m_elapsed += Time.deltaTime;
			Image image = GetComponent<Image> ();
			Color color = image.color;
			color.a = m_from + (m_to - m_from) * Mathf.Clamp01 (m_elapsed / m_time);
			image.color = color;
			if (m_elapsed >= m_time) {
				SafePerform (m_onComplete);
			}
		}
	}
}
