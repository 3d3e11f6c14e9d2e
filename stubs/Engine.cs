// Stand-in for the Unity engine (UnityEngine): the frame loop that the host drives, the clock and
// the message calls (Awake, Start, FixedUpdate, Update, coroutines, LateUpdate).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; internal set; }
		/// <summary>
		/// deltaTime always equals fixedDeltaTime in this stub, because each frame is one fixed
		/// step; in Unity, when read outside FixedUpdate, it is the real length of the last frame.
		/// </summary>
		public static float deltaTime { get { return fixedDeltaTime; } }
		public static float fixedDeltaTime = 0.02f;
	}

	/// <summary>
	/// The host's side of the engine: one frame is one fixed step of Time.fixedDeltaTime.
	/// </summary>
	public static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<KeyValuePair<float, Object>> destroyQueue = new List<KeyValuePair<float, Object>>();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		static int frame;

		public static IEnumerable<GameObject> Objects { get { return objects.Where(o => !o.isAsset); } }

		/// <summary>Clears the scene, the clock, the input and the physics state.</summary>
		public static void Reset()
		{
			foreach (GameObject o in objects.ToList()) Remove(o);
			coroutines.Clear();
			destroyQueue.Clear();
			Physics.Reset();
			Input.Reset();
			Time.time = 0;
			frame = 0;
		}

		/// <summary>Takes an object out of the scene: it becomes a prefab that Instantiate copies.</summary>
		public static GameObject Prefab(GameObject o)
		{
			o.isAsset = true;
			foreach (Transform child in o.transform.children) Prefab(child.gameObject);
			return o;
		}

		public static void Run(float seconds)
		{
			int frames = Mathf.RoundToInt(seconds / Time.fixedDeltaTime);
			for (int i = 0; i < frames; i++) Frame();
		}

		public static void Frame()
		{
			frame++;
			Time.time = frame * Time.fixedDeltaTime;
			foreach (MonoBehaviour b in Behaviours(false)) Awake(b);
			foreach (MonoBehaviour b in Behaviours(true))
				if (!b.started) { b.started = true; Call(b, "Start"); }
			Send("FixedUpdate");
			Physics.Step();
			Send("Update");
			foreach (Coroutine c in coroutines.ToList())
				if (!c.stopped && frame >= c.wakeFrame && Time.time >= c.wakeTime - 0.0001f) Resume(c);
			coroutines.RemoveAll(c => c.stopped);
			foreach (GameObject o in objects.ToList())
				foreach (Animator a in o.components.OfType<Animator>().ToList())
					if (a.enabled && o.activeInHierarchy) a.Tick(Time.deltaTime);
			Send("LateUpdate");
			foreach (KeyValuePair<float, Object> due in destroyQueue.Where(d => d.Key <= Time.time + 0.0001f).ToList())
			{
				destroyQueue.Remove(due);
				Remove(due.Value);
			}
			Input.EndFrame();
			Application.EndFrame();
		}

		internal static void Remove(Object target)
		{
			GameObject o = target as GameObject ?? ((Component)target).gameObject;
			if (target is Component component && !(target is Transform))
			{
				o.components.Remove(component);
				component.destroyed = true;
				return;
			}
			foreach (Transform child in o.transform.children.ToList()) Remove(child.gameObject);
			o.transform.parent = null;
			o.destroyed = true;
			foreach (Component c in o.components) c.destroyed = true;
			objects.Remove(o);
			foreach (Coroutine c in coroutines)
				if (c.owner.gameObject == null) c.stopped = true;
		}

		static List<MonoBehaviour> Behaviours(bool enabledOnly)
		{
			return objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<MonoBehaviour>()
				.Where(b => !enabledOnly || b.enabled).ToList();
		}

		internal static void Awake(MonoBehaviour b)
		{
			if (b.awoken || !b.gameObject.activeInHierarchy) return;
			b.awoken = true;
			Call(b, "Awake");
		}

		static void Send(string message)
		{
			foreach (MonoBehaviour b in Behaviours(true))
				if (b.started && b.enabled && b.gameObject.activeInHierarchy) Call(b, message);
		}

		static void Call(MonoBehaviour b, string message)
		{
			MethodInfo method = FindMethod(b.GetType(), message, 0);
			if (method == null) return;
			if (Invoke(b, method, null) is IEnumerator routine) b.StartCoroutine(routine, message);
		}

		/// <summary>As in Unity, an exception in a script is logged and the frame goes on.</summary>
		internal static object Invoke(MonoBehaviour b, MethodInfo method, object[] arguments)
		{
			try { return method.Invoke(b, arguments); }
			catch (TargetInvocationException e)
			{
				Debug.LogError(e.InnerException);
				return null;
			}
		}

		internal static void Resume(Coroutine c)
		{
			if (c.stopped) return;
			try
			{
				if (!c.routine.MoveNext()) { c.stopped = true; return; }
			}
			catch (Exception e)
			{
				Debug.LogError(e);
				c.stopped = true;
				return;
			}
			c.wakeFrame = frame + 1;
			// Any yielded value other than WaitForSeconds waits one frame here, a yielded
			// Coroutine included; Unity waits for a yielded Coroutine to finish.
			c.wakeTime = c.routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
		}

		/// <summary>The named method, public or not, declared on the type or a base type.</summary>
		internal static MethodInfo FindMethod(Type type, string name, int argumentCount)
		{
			string key = type.FullName + "." + name + "/" + argumentCount;
			if (methods.TryGetValue(key, out MethodInfo found)) return found;
			for (Type t = type; t != null && found == null; t = t.BaseType)
			{
				MethodInfo[] candidates = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(m => m.Name == name && m.GetParameters().Length <= 1).ToArray();
				found = candidates.FirstOrDefault(m => m.GetParameters().Length == argumentCount) ?? candidates.FirstOrDefault();
			}
			methods[key] = found;
			return found;
		}

		internal static object[] Arguments(MethodInfo method, object value)
		{
			ParameterInfo[] parameters = method.GetParameters();
			if (parameters.Length == 0) return null;
			Type type = parameters[0].ParameterType;
			if (value != null && !type.IsInstanceOfType(value) && value is IConvertible)
				value = Convert.ChangeType(value, type);
			return new[] { value };
		}
	}
}
