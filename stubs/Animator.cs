// Stand-in for the Unity engine (UnityEngine): an Animator with named states on one layer. A
// trigger enters the state of its name; a state that reaches normalizedTime 1 goes back to the
// entry state unless it holds; in the entry state a "Run" float moves the object forward.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		public int nameHash;
		public float normalizedTime;
	}

	public class Animator : Behaviour
	{
		/// <summary>Set by the host: the layer's name, the entry state and the root-motion speed.</summary>
		public string layerName = "Base Layer";
		public string entryState = "Idle";
		public float rootMotionSpeed;
		public float speed = 1f;

		Dictionary<string, float> lengths = new Dictionary<string, float>();
		HashSet<string> holding = new HashSet<string>();
		Dictionary<string, float> floats = new Dictionary<string, float>();
		Dictionary<string, bool> bools = new Dictionary<string, bool>();
		List<string> triggers = new List<string>();
		string state;
		float time;

		internal override Component Clone()
		{
			Animator copy = (Animator)base.Clone();
			copy.lengths = new Dictionary<string, float>(lengths);
			copy.holding = new HashSet<string>(holding);
			copy.floats = new Dictionary<string, float>(floats);
			copy.bools = new Dictionary<string, bool>(bools);
			copy.triggers = new List<string>(triggers);
			return copy;
		}

		/// <summary>Host side: declares a state, its clip length in seconds and whether it holds at its end.</summary>
		public void AddState(string name, float length = 1f, bool hold = false)
		{
			lengths[name] = length;
			if (hold) holding.Add(name);
		}

		public string stateName { get { return state ?? entryState; } }

		public static int StringToHash(string name)
		{
			unchecked
			{
				int hash = (int)2166136261;
				foreach (char c in name) hash = (hash ^ c) * 16777619;
				return hash;
			}
		}

		public void SetTrigger(string name) { if (!triggers.Contains(name)) triggers.Add(name); }
		public void ResetTrigger(string name) { triggers.Remove(name); }

		public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
		{
			state = stateName;
			time = normalizedTime;
		}

		public void SetFloat(string name, float value) { floats[name] = value; }
		public float GetFloat(string name) { return floats.TryGetValue(name, out float v) ? v : 0f; }
		public void SetBool(string name, bool value) { bools[name] = value; }
		public bool GetBool(string name) { return bools.TryGetValue(name, out bool v) && v; }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo { nameHash = StringToHash(layerName + "." + stateName), normalizedTime = time };
		}

		internal void Tick(float deltaTime)
		{
			string next = triggers.FirstOrDefault(t => lengths.ContainsKey(t));
			if (next != null)
			{
				triggers.Remove(next);
				Play(next);
				return;
			}
			float length = lengths.TryGetValue(stateName, out float l) ? l : 1f;
			time += speed * deltaTime / length;
			if (stateName == entryState) time %= 1f;
			else if (time >= 1f && !holding.Contains(stateName)) Play(entryState);
			float run = GetFloat("Run");
			if (stateName == entryState && run > 0 && rootMotionSpeed > 0)
			{
				Vector3 motion = transform.forward * run * rootMotionSpeed * deltaTime;
				CharacterController controller = GetComponent<CharacterController>();
				if (controller != null && controller.enabled) controller.Move(motion);
				else transform.position += motion;
			}
		}
	}
}
