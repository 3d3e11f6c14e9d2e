// Stand-in for the Unity engine (UnityEngine): input set by the host, the log, renderers and
// materials, sound sources, PlayerPrefs in memory, level loading and the cursor.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum KeyCode { None, Escape, Q, E }

	/// <summary>The host sets axes, which hold until changed, and presses, which last one frame.</summary>
	public static class Input
	{
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static readonly HashSet<string> pressed = new HashSet<string>();

		public static void SetAxis(string name, float value) { axes[name] = value; }
		public static void Press(string name) { pressed.Add(name); }

		internal static void EndFrame() { pressed.Clear(); }
		internal static void Reset() { axes.Clear(); pressed.Clear(); }

		public static float GetAxis(string name) { return axes.TryGetValue(name, out float v) ? v : 0f; }
		public static bool GetButtonDown(string name) { return pressed.Contains(name); }
		public static bool GetMouseButtonDown(int button) { return pressed.Contains("mouse" + button); }
		public static bool GetKeyDown(KeyCode key) { return pressed.Contains(key.ToString()); }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.Error.WriteLine(message); }
		public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
	}

	public class Material : Object
	{
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		public int renderQueue = 2000;

		public void SetFloat(string name, float value) { floats[name] = value; }
		public float GetFloat(string name) { return floats.TryGetValue(name, out float v) ? v : 0f; }
		public void SetColor(string name, Color value) { colors[name] = value; }
		public Color GetColor(string name) { return colors.TryGetValue(name, out Color c) ? c : Color.white; }
	}

	public class Renderer : Component
	{
		public Material[] materials = { new Material() };
		public Material material { get { return materials[0]; } set { materials[0] = value; } }
	}

	public class SkinnedMeshRenderer : Renderer { }

	public class AudioClip : Object
	{
		public float length = 1f;
	}

	/// <summary>A source plays its clip for the clip's length; nothing is heard.</summary>
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		float endTime = -1f;

		public bool isPlaying { get { return Time.time < endTime; } }

		public void Play() { endTime = Time.time + (clip != null ? clip.length : 0f); }
	}

	public class AudioListener : Behaviour { }

	public static class PlayerPrefs
	{
		static readonly Dictionary<string, int> ints = new Dictionary<string, int>();

		public static int GetInt(string key, int defaultValue = 0) { return ints.TryGetValue(key, out int v) ? v : defaultValue; }
		public static void SetInt(string key, int value) { ints[key] = value; }
		public static void DeleteKey(string key) { ints.Remove(key); }
	}

	/// <summary>LoadLevel takes effect at the end of the frame: every object not kept by
	/// DontDestroyOnLoad is destroyed, and the host builds the level of that name.</summary>
	public static class Application
	{
		static string pending;
		public static string loadedLevelName { get; private set; } = "";
		public static event Action<string> levelLoaded;

		public static void LoadLevel(string name) { pending = name; }

		internal static void EndFrame()
		{
			if (pending == null) return;
			loadedLevelName = pending;
			pending = null;
			foreach (GameObject o in Engine.objects.Where(o => o.transform.parent == null && !o.keptOnLoad && !o.isAsset).ToList())
				Engine.Remove(o);
			if (levelLoaded != null) levelLoaded(loadedLevelName);
		}
	}

	public static class Screen
	{
		public static bool lockCursor;
	}
}
