// Stand-in for the Unity engine: the frame loop the host drives (Host), coroutines and messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	// Stand-in-only API: the example and the tests run the engine through it.
	public static class Host
	{
		internal static readonly List<GameObject> roots = new List<GameObject>();
		internal static readonly List<Behaviour> live = new List<Behaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Object> pendingDestroy = new List<Object>();
		internal static readonly List<AsyncOperation> sceneOps = new List<AsyncOperation>();
		internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>(), keysNext = new HashSet<KeyCode>();
		static readonly List<Action> posted = new List<Action>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
		internal static bool inFrame, pointerDown, pointerWasDown, pointerNext;
		internal static Vector2 pointer, pointerNextPosition;
		internal static int frameCount;

		internal static double Now { get { return frameCount / 60.0; } }

		public static string ActiveScene { get; private set; } = "";

		public static IEnumerable<GameObject> Roots { get { return roots.ToArray(); } }

		public static void RunFrame()
		{
			Http.Publish();
			frameCount++;
			keysDown.UnionWith(keysNext);
			keysNext.Clear();
			pointerWasDown = pointerDown;
			pointerDown = pointerNext;
			pointer = pointerNextPosition;
			inFrame = true;
			// An exception from Awake, Start, Update, a Tick or a coroutine leaves RunFrame after
			// the finally cleanup and skips the rest of the frame, unlike Unity, which logs it and
			// carries on.
			try
			{
				var actions = posted.ToArray();
				posted.Clear();
				foreach (var a in actions) a();
				foreach (var op in sceneOps.ToArray()) Activate(op);
				foreach (var b in live.ToArray())
				{
					if (b is MonoBehaviour m && m.awoken && !m.started && m.awakeFrame < frameCount && m.isActiveAndEnabled)
					{
						m.started = true;
						if (Message(m, "Start") is IEnumerator e) m.StartCoroutine(e);
					}
				}
				foreach (var b in live.ToArray()) if (b is MonoBehaviour m && m.started && m.isActiveAndEnabled) Message(m, "Update");
				foreach (var b in live.ToArray()) if (b.isActiveAndEnabled) b.Tick();
				foreach (var c in coroutines.ToArray())
				{
					if (c.done) continue;
					if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) c.done = true;
					else if (c.Ready()) c.Step();
				}
				while (pendingDestroy.Count > 0)
				{
					var list = pendingDestroy.ToArray();
					pendingDestroy.Clear();
					foreach (var o in list) DestroyNow(o);
				}
			}
			finally
			{
				inFrame = false;
				keysDown.Clear();
				coroutines.RemoveAll(c => c.done);
				live.RemoveAll(b => b.destroyed);
			}
		}

		public static void RunFrames(int n)
		{
			for (int i = 0; i < n; i++) RunFrame();
		}

		public static bool RunUntil(Func<bool> condition, int maxFrames = 20000)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (condition()) return true;
				RunFrame();
			}
			return condition();
		}

		public static void Post(Action action) { posted.Add(action); }

		public static void RegisterScene(string name, Action builder) { scenes[name] = builder; }

		public static GameObject Find(string path)
		{
			int slash = path.IndexOf('/');
			string first = slash < 0 ? path : path.Substring(0, slash);
			foreach (var r in roots.ToArray())
			{
				if (r.name != first) continue;
				if (slash < 0) return r;
				var t = r.transform.Find(path.Substring(slash + 1));
				if (t is not null) return t.gameObject;
			}
			return null;
		}

		public static void PressKey(KeyCode key) { keysNext.Add(key); }

		// The pointer (a finger or the mouse's button 0) as the next frame sees it.
		public static void SetPointer(bool down, Vector2 position)
		{
			pointerNext = down;
			pointerNextPosition = position;
		}

		public static GameObject LoadDescription(string json) { return Prefab.Load(json); }

		public static void Reset()
		{
			inFrame = false;
			foreach (var g in roots.ToArray()) DestroyNow(g);
			roots.Clear();
			live.Clear();
			coroutines.Clear();
			posted.Clear();
			pendingDestroy.Clear();
			sceneOps.Clear();
			keysDown.Clear();
			keysNext.Clear();
			pointerDown = pointerWasDown = pointerNext = false;
			Http.jobs.Clear();
			ActiveScene = "";
			frameCount = 0;
			PlayerPrefs.loadedFrom = null;
			Application.OpenedURLs.Clear();
			Application.QuitCalled = false;
			Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			Application.platform = RuntimePlatform.Android;
			Handheld.PlayedMovies.Clear();
		}

		static void Activate(AsyncOperation op)
		{
			// A load takes two frames. The first sets progress to 0.9; the next, if activation is
			// allowed, replaces the scene and runs its builder. Unity instead loads over however
			// much real time loading needs.
			if (op.loadedFrame < 0)
			{
				op.loadedFrame = frameCount;
				op.progress = 0.9f;
				return;
			}
			if (!op.allowSceneActivation || op.loadedFrame >= frameCount) return;
			sceneOps.Remove(op);
			if (op.mode == LoadSceneMode.Single)
			{
				foreach (var g in roots.ToArray()) if (!g.kept) DestroyNow(g);
				ActiveScene = op.scene;
			}
			if (scenes.TryGetValue(op.scene, out var builder)) builder();
			op.progress = 1f;
			op.isDone = true;
		}

		internal static void DestroyNow(Object o)
		{
			if (o == null) return;
			if (o is GameObject g)
			{
				foreach (var t in g.transform.children.ToArray()) DestroyNow(t.gameObject);
				foreach (var c in g.components.ToArray()) if (!(c is Transform)) DestroyNow(c);
				g.transform.Detach();
				g.transform.destroyed = true;
			}
			else if (o is Component c)
			{
				if (c is Transform) return;
				if (c is MonoBehaviour m && m.awoken) Message(m, "OnDestroy");
				c.go.components.Remove(c);
			}
			o.destroyed = true;
		}

		// Calls a message (a parameterless instance method, public or not) if the behaviour has one.
		internal static object Message(MonoBehaviour m, string name)
		{
			var key = (m.GetType(), name);
			if (!messages.TryGetValue(key, out var mi))
			{
				mi = FindMethod(key.Item1, name, 0, true);
				if (mi != null && mi.GetParameters().Length != 0) mi = null;
				messages[key] = mi;
			}
			return mi == null ? null : Call(m, mi, null);
		}

		// An instance method by name with at most one parameter, preferring `wanted` parameters.
		internal static MethodInfo FindMethod(Type type, string name, int wanted, bool nonPublic)
		{
			var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly | (nonPublic ? BindingFlags.NonPublic : 0);
			MethodInfo any = null;
			for (var t = type; t != null; t = t.BaseType)
			{
				foreach (var m in t.GetMethods(flags))
				{
					if (m.Name != name) continue;
					int n = m.GetParameters().Length;
					if (n == wanted) return m;
					if (n <= 1 && any == null) any = m;
				}
			}
			return any;
		}

		// Invokes with the value converted to the parameter's type; exceptions are not wrapped.
		internal static object Call(object target, MethodInfo m, object value)
		{
			var ps = m.GetParameters();
			object[] args = null;
			if (ps.Length == 1)
			{
				var pt = ps[0].ParameterType;
				if (value == null) value = pt.IsValueType ? Activator.CreateInstance(pt) : null;
				else if (!pt.IsInstanceOfType(value))
					value = pt.IsEnum ? Enum.Parse(pt, value.ToString()) : Convert.ChangeType(value, pt, System.Globalization.CultureInfo.InvariantCulture);
				args = new[] { value };
			}
			return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
		}
	}

	public sealed class Coroutine
	{
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal bool done;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		object waitFor;
		int yieldFrame;
		double resumeAt;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
			stack.Push(routine);
		}

		internal bool Ready()
		{
			if (Host.frameCount <= yieldFrame) return false;
			switch (waitFor)
			{
				// Seconds count simulated frames, not real time. For example, WaitForSeconds(0.5f)
				// yielded in frame f has resumeAt (f+30)/60, so it steps again in frame f+30.
				case WaitForSeconds _: return Host.Now + 1e-9 >= resumeAt;
				case Coroutine c: return c.done;
				case AsyncOperation op: return op.isDone;
				case WWW w: return w.isDone;
				case UnityWebRequest r: return r.isDone;
				default: return true;
			}
		}

		internal void Step()
		{
			try
			{
				while (!done)
				{
					var top = stack.Peek();
					if (!top.MoveNext())
					{
						stack.Pop();
						if (stack.Count > 0) continue;
						done = true;
						foreach (var c in Host.coroutines.ToArray()) if (!c.done && c.waitFor == this && c.Ready()) c.Step();
						return;
					}
					if (top.Current is IEnumerator nested)
					{
						stack.Push(nested);
						continue;
					}
					waitFor = top.Current;
					yieldFrame = Host.frameCount;
					if (waitFor is WaitForSeconds w) resumeAt = Host.Now + w.seconds;
					return;
				}
			}
			catch
			{
				done = true;
				throw;
			}
		}
	}

	public sealed class WaitForSeconds
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
}
