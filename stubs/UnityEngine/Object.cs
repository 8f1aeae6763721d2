// Stand-in for the Unity engine: Object, GameObject, Component, Transform, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		string m_name = "";

		public Object() { }

		public virtual string name { get { return m_name; } set { m_name = value; } }

		public static void Destroy(Object obj)
		{
			if (obj is null) return;
			// Outside a frame the object is destroyed at once; Unity always defers Destroy to the
			// end of the current frame.
			if (Host.inFrame) Host.pendingDestroy.Add(obj);
			else Host.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.gameObject;
			if (go is null) return;
			var t = go.transform;
			while (t.m_parent is not null) t = t.m_parent;
			t.gameObject.kept = true;
		}

		public static Object Instantiate(Object original) { return Make(original, null); }

		public static Object Instantiate(Object original, Transform parent) { return Make(original, parent); }

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			var o = Make(original, null);
			var go = o as GameObject ?? (o as Component)?.gameObject;
			// Rotation is ignored, unlike Unity.
			if (go is not null) go.transform.position = position;
			return o;
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Make(original, null); }

		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Make(original, parent); }

		static Object Make(Object original, Transform parent)
		{
			if (original is GameObject g) return g.Copy(parent);
			if (original is Component c) return c.gameObject.Copy(parent).components[c.gameObject.components.IndexOf(c)];
			var o = (Object)original.MemberwiseClone();
			o.destroyed = false;
			return o;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
			if (an || bn) return an && bn && (a is null || b is null || ReferenceEquals(a, b));
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public override bool Equals(object other) { return ReferenceEquals(this, other); }

		public override int GetHashCode() { return base.GetHashCode(); }
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal readonly bool isAsset;
		internal bool active = true, kept;
		internal System.Text.Json.JsonElement? desc;
		readonly Transform m_transform;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, false) { }

		internal GameObject(string name, bool asset)
		{
			this.name = name;
			isAsset = asset;
			// Every GameObject gets a RectTransform here, while Unity gives new GameObjects a
			// plain Transform.
			m_transform = new RectTransform();
			m_transform.go = this;
			components.Add(m_transform);
			if (!asset) Host.roots.Add(this);
		}

		public Transform transform { get { return m_transform; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy
		{
			get { return !destroyed && !isAsset && active && (m_transform.m_parent is null || m_transform.m_parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			active = value;
			// No OnEnable or OnDisable is sent, unlike Unity.
			AwakeTree();
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType)
		{
			var c = Attach(componentType);
			AwakeTree();
			return c;
		}

		internal Component Attach(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			components.Add(c);
			if (!isAsset && c is Behaviour b) Host.live.Add(b);
			return c;
		}

		// Awake for every MonoBehaviour in this tree not yet awoken, where the object is active in hierarchy.
		internal void AwakeTree()
		{
			if (!activeInHierarchy) return;
			foreach (var c in components.ToArray())
			{
				if (c is MonoBehaviour m && !m.awoken && !m.destroyed)
				{
					m.awoken = true;
					m.awakeFrame = Host.frameCount;
					Host.Message(m, "Awake");
				}
			}
			foreach (var t in m_transform.children.ToArray()) t.gameObject.AwakeTree();
		}

		public T GetComponent<T>()
		{
			foreach (var c in components) if (c is T t) return t;
			return default;
		}

		public Component GetComponent(Type type)
		{
			return components.FirstOrDefault(type.IsInstanceOfType);
		}

		public T[] GetComponents<T>()
		{
			return components.OfType<T>().ToArray();
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			var all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default;
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			Collect(list, includeInactive);
			return list.ToArray();
		}

		void Collect<T>(List<T> list, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (var c in components) if (c is T t) list.Add(t);
			foreach (var t in m_transform.children) t.gameObject.Collect(list, includeInactive);
		}

		public void SendMessage(string methodName, object value = null)
		{
			foreach (var c in components.ToArray())
			{
				if (!(c is MonoBehaviour)) continue;
				var m = Host.FindMethod(c.GetType(), methodName, value == null ? 0 : 1, true);
				// A component without the method is silently skipped; Unity's default SendMessage
				// logs an error when no component has a receiver.
				if (m != null) Host.Call(c, m, value);
			}
		}

		// A new live tree: built from the prefab description when there is one, else cloned.
		internal GameObject Copy(Transform parent)
		{
			if (desc.HasValue) return Prefab.Build(desc.Value, parent, false);
			var g = Clone(parent);
			g.AwakeTree();
			return g;
		}

		GameObject Clone(Transform parent)
		{
			var g = new GameObject(name);
			g.active = active;
			if (parent is not null) g.m_transform.Attach(parent);
			g.m_transform.localPosition = m_transform.localPosition;
			g.m_transform.localScale = m_transform.localScale;
			foreach (var c in components)
			{
				if (c is Transform) continue;
				var n = g.Attach(c.GetType());
				// Fields are copied as they are, so references to objects inside the source tree
				// still point at the source, whereas Unity remaps them to the copies.
				for (var t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						f.SetValue(n, f.GetValue(c));
				if (c is Behaviour b) ((Behaviour)n).enabled = b.enabled;
			}
			foreach (var t in m_transform.children) t.gameObject.Clone(g.m_transform);
			return g;
		}
	}

	public class Component : Object
	{
		internal GameObject go;

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public override string name { get { return go.name; } set { go.name = value; } }

		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public Component GetComponent(Type type) { return go.GetComponent(type); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return go.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }
		public void SendMessage(string methodName, object value = null) { go.SendMessage(methodName, value); }
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get; set; }
		public Vector3 localScale { get; set; } = Vector3.one;

		public Vector3 position
		{
			// World position is just the sum of local positions, and parent rotation and scale are
			// ignored, unlike Unity.
			get { return m_parent is null ? localPosition : m_parent.position + localPosition; }
			set { localPosition = m_parent is null ? value : value - m_parent.position; }
		}

		public Transform parent { get { return m_parent; } set { SetParent(value); } }

		public void SetParent(Transform parent) { SetParent(parent, true); }

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			var world = position;
			Attach(parent);
			if (worldPositionStays) position = world;
			gameObject.AwakeTree();
		}

		internal void Attach(Transform parent)
		{
			Detach();
			m_parent = parent;
			if (parent is not null) parent.children.Add(this);
			else if (!gameObject.isAsset) Host.roots.Add(gameObject);
		}

		internal void Detach()
		{
			if (m_parent is not null) m_parent.children.Remove(this);
			else Host.roots.Remove(gameObject);
			m_parent = null;
		}

		public Transform Find(string path)
		{
			var t = this;
			foreach (var n in path.Split('/'))
			{
				t = t.children.Find(c => c.name == n);
				if (t is null) return null;
			}
			return t;
		}

		public Transform FindChild(string name) { return Find(name); }

		public void Translate(Vector3 translation) { position = position + translation; }

		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
	}

	public sealed class RectTransform : Transform { }

	public class Behaviour : Component
	{
		public bool enabled { get; set; } = true;
		public bool isActiveAndEnabled { get { return !destroyed && enabled && go.activeInHierarchy; } }

		// Per-frame engine work of built-in components (Animator, AudioSource).
		internal virtual void Tick() { }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;
		internal int awakeFrame;

		public MonoBehaviour() { }

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var c = new Coroutine(this, routine);
			Host.coroutines.Add(c);
			c.Step();
			return c;
		}

		public Coroutine StartCoroutine(string methodName)
		{
			var m = Host.FindMethod(GetType(), methodName, 0, true);
			return StartCoroutine((IEnumerator)Host.Call(this, m, null));
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (var c in Host.coroutines) if (c.owner == this && c.routine == routine) c.done = true;
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine is not null) routine.done = true;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }
}
