// Stand-in for the Unity engine: AsyncOperation and SceneManager (scenes are builders the host registers).
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class AsyncOperation
	{
		internal string scene;
		internal LoadSceneMode mode;
		internal int loadedFrame = -1;

		public float progress { get; internal set; }
		public bool isDone { get; internal set; }
		public bool allowSceneActivation { get; set; } = true;
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public static class SceneManager
	{
		// Loaded on the next frame (progress 0.9); activated on a later frame once allowSceneActivation is true.
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			var op = new AsyncOperation { scene = sceneName, mode = mode };
			Host.sceneOps.Add(op);
			return op;
		}
	}
}
