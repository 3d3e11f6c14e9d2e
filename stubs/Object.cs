// Stand-in for the Unity engine (UnityEngine): objects, game objects, components and messages.
// Only the members that src/, the example and the tests call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		string objectName;
		internal bool destroyed;
		internal bool keptOnLoad;

		public virtual string name { get { return objectName; } set { objectName = value; } }

		// As in Unity, a destroyed object compares equal to null.
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = ReferenceEquals(a, null) || a.destroyed;
			bool bNull = ReferenceEquals(b, null) || b.destroyed;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static Object Instantiate(Object original)
		{
			// Only a GameObject can be copied here; a Component throws an InvalidCastException.
			// Unity also accepts a Component, copies its game object and returns the copied
			// component.
			GameObject source = (GameObject)original;
			GameObject copy = GameObject.Copy(source, null, source.transform.position, source.transform.rotation);
			return copy;
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return GameObject.Copy((GameObject)original, null, position, rotation);
		}

		public static void Destroy(Object obj, float delay = 0f)
		{
			if (obj == null) return;
			Engine.destroyQueue.Add(new KeyValuePair<float, Object>(Time.time + delay, obj));
		}

		public static Object FindObjectOfType(Type type)
		{
			return FindObjectsOfType(type).FirstOrDefault();
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			// Only components are searched, so asking for typeof(GameObject) gives an empty array
			// in this stub; Unity returns the active game objects.
			return Engine.objects.Where(o => o.activeInHierarchy)
				.SelectMany(o => o.components).Where(c => type.IsInstanceOfType(c)).ToArray();
		}

		public static void DontDestroyOnLoad(Object target)
		{
			// The Application stub only checks the flag on root game objects, so passing a
			// Component keeps nothing here; Unity keeps that component's whole transform
			// hierarchy.
			target.keptOnLoad = true;
		}

		public override string ToString() { return name; }
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool isAsset;
		public string tag = "Untagged";
		public int layer;
		public bool activeSelf { get; private set; }
		public Transform transform { get; private set; }

		public GameObject(string name = "New Game Object")
		{
			this.name = name;
			activeSelf = true;
			transform = new Transform();
			transform.gameObject = this;
			components.Add(transform);
			Engine.objects.Add(this);
		}

		public bool activeInHierarchy
		{
			get { return activeSelf && !isAsset && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public GameObject gameObject { get { return this; } }

		public void SetActive(bool value)
		{
			activeSelf = value;
			if (!value)
				foreach (Coroutine c in Engine.coroutines)
					if (!c.owner.gameObject.activeInHierarchy) c.stopped = true;
		}

		public bool CompareTag(string value) { return tag == value; }

		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

		public T AddComponent<T>() where T : Component, new()
		{
			// Awake is not called here until the next Engine.Frame; Unity calls Awake at once when
			// the component is added to an active object.
			T component = new T();
			component.gameObject = this;
			components.Add(component);
			return component;
		}

		public static GameObject Find(string name)
		{
			// Only an exact name is matched; Unity also accepts a path with '/' through the
			// hierarchy.
			return Engine.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
		}

		/// <summary>
		/// Calls the named method, private or not, on every MonoBehaviour of this object; a method
		/// that returns IEnumerator is started as a coroutine, as Unity does.
		/// </summary>
		public void SendMessage(string methodName, object value = null)
		{
			if (!Deliver(methodName, value, false)) Debug.LogError("SendMessage " + methodName + " has no receiver on " + name);
		}

		/// <summary>Calls the named method on each (enabled, if asked) MonoBehaviour; false when none has it.</summary>
		internal bool Deliver(string methodName, object value, bool enabledOnly)
		{
			bool received = false;
			foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToList())
			{
				MethodInfo method = Engine.FindMethod(behaviour.GetType(), methodName, value == null ? 0 : 1);
				if (method == null || (enabledOnly && !behaviour.enabled)) continue;
				received = true;
				if (Engine.Invoke(behaviour, method, Engine.Arguments(method, value)) is IEnumerator routine) behaviour.StartCoroutine(routine, methodName);
			}
			return received;
		}

		/// <summary>
		/// Copies a hierarchy with its components; references that point into the copied hierarchy
		/// are pointed at the copy. Awake runs on the copy's active behaviours.
		/// </summary>
		internal static GameObject Copy(GameObject source, Transform parent, Vector3 position, Quaternion rotation)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CopyTree(source, map);
			copy.name = source.name + "(Clone)";
			copy.transform.parent = parent;
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			foreach (Object made in map.Values.Where(v => v is Component && !(v is Transform)))
				for (Type t = made.GetType(); t != typeof(Object); t = t.BaseType)
					foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						object value = field.GetValue(made);
						if (value is Object o && map.TryGetValue(o, out Object mapped))
							field.SetValue(made, mapped);
						else if (value is Object[] array && field.FieldType.IsArray)
						{
							Array fresh = Array.CreateInstance(field.FieldType.GetElementType(), array.Length);
							for (int i = 0; i < array.Length; i++)
								fresh.SetValue(array[i] != null && map.TryGetValue(array[i], out Object m) ? m : array[i], i);
							field.SetValue(made, fresh);
						}
					}
			foreach (MonoBehaviour behaviour in map.Values.OfType<MonoBehaviour>())
				Engine.Awake(behaviour);
			return copy;
		}

		static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.name);
			copy.tag = source.tag;
			copy.layer = source.layer;
			copy.activeSelf = source.activeSelf;
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localRotation = source.transform.localRotation;
			map[source] = copy;
			map[source.transform] = copy.transform;
			foreach (Component component in source.components.Where(c => !(c is Transform)))
			{
				Component made = component.Clone();
				made.gameObject = copy;
				copy.components.Add(made);
				map[component] = made;
			}
			foreach (Transform child in source.transform.children.ToList())
			{
				GameObject childCopy = CopyTree(child.gameObject, map);
				childCopy.transform.SetParentLocal(copy.transform);
			}
			return copy;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public bool CompareTag(string value) { return gameObject.CompareTag(value); }
		public void SendMessage(string methodName, object value = null) { gameObject.SendMessage(methodName, value); }

		internal virtual Component Clone() { return (Component)MemberwiseClone(); }
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;

		internal override Component Clone()
		{
			MonoBehaviour copy = (MonoBehaviour)base.Clone();
			copy.awoken = false;
			copy.started = false;
			return copy;
		}

		public Coroutine StartCoroutine(IEnumerator routine) { return StartCoroutine(routine, null); }

		public Coroutine StartCoroutine(string methodName, object value = null)
		{
			MethodInfo method = Engine.FindMethod(GetType(), methodName, value == null ? 0 : 1);
			if (method == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			return StartCoroutine((IEnumerator)Engine.Invoke(this, method, Engine.Arguments(method, value)), methodName);
		}

		internal Coroutine StartCoroutine(IEnumerator routine, string methodName)
		{
			Coroutine coroutine = new Coroutine { owner = this, method = methodName, routine = routine };
			Engine.coroutines.Add(coroutine);
			Engine.Resume(coroutine);
			return coroutine;
		}

		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine c in Engine.coroutines)
				if (c.owner == this && c.method == methodName) c.stopped = true;
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in Engine.coroutines)
				if (c.owner == this) c.stopped = true;
		}
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal string method;
		internal IEnumerator routine;
		internal float wakeTime;
		internal int wakeFrame;
		internal bool stopped;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }
}
