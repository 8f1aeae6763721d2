// Stand-in for the Unity engine: Animator, Canvas, Sprite, Texture2D.
namespace UnityEngine
{
	public class Animator : Behaviour
	{
		// Seconds of the current state; set from a prefab field.
		public float length = 1f;
		float stateTime;

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo { normalizedTime = stateTime / length };
		}

		public void Play(string stateName) { Play(stateName, 0, 0f); }

		public void Play(string stateName, int layer, float normalizedTime)
		{
			stateTime = normalizedTime * length;
		}

		internal override void Tick() { stateTime += Time.deltaTime; }
	}

	public struct AnimatorStateInfo
	{
		public float normalizedTime { get; internal set; }
	}

	public sealed class Canvas : Behaviour
	{
		public bool overrideSorting { get; set; }
	}

	public sealed class Sprite : Object
	{
		public Texture2D texture { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture }; }
	}

	public class Texture2D : Object
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		public int width { get; private set; }
		public int height { get; private set; }

		// Reads the size from a PNG header; other data keeps the size.
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length == 0) return false;
			if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
				height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
			}
			return true;
		}
	}
}
