using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Common
{
	/// <summary>
	/// An Image whose sprite is downloaded from a URL.
	/// </summary>
	public class WWWImage : MonoBehaviour
	{
		private string m_url;

		/// <summary>
		/// Hides the image until the next one has loaded.
		/// </summary>
		public void Invisible ()
		{
			GetComponent<Image> ().color = Color.clear;
		}

		public void SetImageUrl (string url)
		{
			m_url = url;
			StartCoroutine (LoadImage (url));
		}

		private IEnumerator LoadImage (string url)
		{
			using (WWW www = new WWW (url)) {
				yield return www;
				Texture2D texture = new Texture2D (2, 2);
				// Only the newest URL is shown, when it has loaded.
				if (url != m_url || !string.IsNullOrEmpty (www.error) || !texture.LoadImage (www.bytes)) {
					yield break;
				}
				Image image = GetComponent<Image> ();
				image.sprite = Sprite.Create (texture, new Rect (0, 0, texture.width, texture.height), new Vector2 (0.5f, 0.5f));
				image.color = Color.white;
			}
		}
	}
}
