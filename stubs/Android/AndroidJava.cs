// Stand-in for Unity's Android Java bridge: AndroidJavaClass/Object call, by name and reflection, the C# classes in Android.Java that stand in for the Java side.
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class AndroidJavaException : System.Exception
	{
		public AndroidJavaException(string message) : base(message) { }
	}

	/// <summary>
	/// Unlike Unity's class, this one isn't IDisposable and holds no JNI reference to release.
	/// </summary>
	public class AndroidJavaObject
	{
		internal object m_object;       // the Java-side stand-in object (null for a class)
		internal System.Type m_class;   // its class

		internal AndroidJavaObject() { }

		internal AndroidJavaObject(object javaObject)
		{
			m_object = javaObject;
			m_class = javaObject.GetType();
		}

		public void CallStatic(string methodName, params object[] args)
		{
			Invoke(null, methodName, args);
		}

		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
		{
			return Wrap<ReturnType>(Invoke(null, methodName, args));
		}

		public ReturnType Call<ReturnType>(string methodName, params object[] args)
		{
			if (m_object == null)
				throw new AndroidJavaException("java.lang.NullPointerException: " + methodName + " called on a class");
			return Wrap<ReturnType>(Invoke(m_object, methodName, args));
		}

		public FieldType GetStatic<FieldType>(string fieldName)
		{
			var f = m_class.GetField(fieldName, BindingFlags.Public | BindingFlags.Static);
			if (f == null)
				throw new AndroidJavaException("java.lang.NoSuchFieldError: no static field with name='" + fieldName + "' in " + m_class.Name);
			return Wrap<FieldType>(f.GetValue(null));
		}

		object Invoke(object target, string methodName, object[] args)
		{
			args = (args ?? new object[0]).Select(a => a is AndroidJavaObject j ? j.m_object : a).ToArray();
			var flags = BindingFlags.Public | (target == null ? BindingFlags.Static : BindingFlags.Instance);
			// Overloads are matched by name and argument count only, taking the first found;
			// Unity's bridge instead builds a JNI signature from the argument types.
			var m = m_class.GetMethods(flags).FirstOrDefault(x => x.Name == methodName && x.GetParameters().Length == args.Length);
			if (m == null)
				throw new AndroidJavaException("java.lang.NoSuchMethodError: no " + (target == null ? "static " : "") + "method with name='" + methodName + "' in " + m_class.Name);
			return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
		}

		static T Wrap<T>(object result)
		{
			if (result == null)
				return default(T);
			if (typeof(T) == typeof(AndroidJavaObject) && !(result is AndroidJavaObject))
				return (T)(object)new AndroidJavaObject(result);
			return (T)result;
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className)
		{
			// Only the Java class names listed in Device.Classes resolve here; any other name
			// throws, even one that exists on Android.
			if (!Android.Java.Device.Classes.TryGetValue(className, out m_class))
				throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
		}
	}

	// Base of the C# objects handed to Java as listeners; the Java side calls their methods by name.
	public class AndroidJavaProxy
	{
		internal readonly string m_javaInterface;

		public AndroidJavaProxy(string javaInterface)
		{
			m_javaInterface = javaInterface;
		}

		public object Invoke(string methodName, params object[] args)
		{
			args = args ?? new object[0];
			const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
			for (var t = GetType(); t != null; t = t.BaseType)
			{
				var m = t.GetMethods(flags).FirstOrDefault(x => x.Name == methodName && x.GetParameters().Length == args.Length);
				if (m != null)
					return m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);
			}
			throw new AndroidJavaException("No such proxy method: " + m_javaInterface + "." + methodName);
		}
	}
}
