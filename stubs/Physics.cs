// Stand-in for the Unity engine (UnityEngine): a small physics of axis-aligned boxes. Colliders are
// boxes, a CharacterController is the box around its capsule, rays and sphere casts hit solid
// colliders, and each fixed step a trigger that newly overlaps a collider sends OnTriggerEnter.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Collider : Behaviour
	{
		public Vector3 center;
		public Vector3 size = new Vector3(1, 1, 1);
		public bool isTrigger;

		internal virtual Vector3 extents { get { return size / 2; } }
		internal Vector3 min { get { return transform.position + center - extents; } }
		internal Vector3 max { get { return transform.position + center + extents; } }
		internal bool live { get { return enabled && gameObject.activeInHierarchy; } }
	}

	public class CharacterController : Collider
	{
		public float radius = 0.5f;
		public float height = 2f;
		const float skin = 0.25f;

		internal override Vector3 extents { get { return new Vector3(radius, height / 2, radius); } }

		/// <summary>Ground within a small skin below the controller.</summary>
		public bool isGrounded
		{
			get
			{
				Vector3 low = min, high = max;
				return Physics.Solids(this).Any(c => Physics.Overlap(c.min, c.max, new Vector3(low.x, low.y - skin, low.z), new Vector3(high.x, low.y + 0.01f, high.z)));
			}
		}

		/// <summary>Moves unless a solid collider would newly block it; a step down stops on the ground.</summary>
		public void Move(Vector3 motion)
		{
			Slide(new Vector3(motion.x, 0, 0));
			Slide(new Vector3(0, 0, motion.z));
			// Upward motion passes through any collider here, while Unity's controller stops
			// against a ceiling.
			if (motion.y > 0) transform.position += new Vector3(0, motion.y, 0);
			else if (motion.y < 0)
			{
				float floor = min.y + motion.y;
				foreach (Collider c in Physics.Solids(this))
					if (c.max.y <= min.y + 0.01f && Physics.Overlap(c.min, c.max, new Vector3(min.x, floor, min.z), new Vector3(max.x, min.y, max.z)))
						floor = Math.Max(floor, c.max.y);
				transform.position += new Vector3(0, floor - min.y, 0);
			}
		}

		void Slide(Vector3 step)
		{
			if (step == Vector3.zero) return;
			Vector3 low = min + step, high = max + step;
			if (Physics.Solids(this).Any(c => Physics.Overlap(c.min, c.max, low, high) && !Physics.Overlap(c.min, c.max, min, max)))
				return;
			transform.position += step;
		}
	}

	public class Rigidbody : Component
	{
		/// <summary>
		/// Nothing reads useGravity in this stub, so no body falls or moves, unlike in Unity's
		/// simulation.
		/// </summary>
		public bool useGravity = true;
	}

	public struct Ray
	{
		public Vector3 origin;
		public Vector3 direction;

		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public float distance;
		public Collider collider;
		public Transform transform { get { return collider.transform; } }
	}

	public struct LayerMask
	{
		public int value;
		public static implicit operator int(LayerMask mask) { return mask.value; }
		public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }
	}

	public static class Physics
	{
		const int DefaultRaycastLayers = ~(1 << 2);
		static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
		static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

		internal static void Reset()
		{
			ignored.Clear();
			touching.Clear();
		}

		public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
		{
			if (ignore) { ignored.Add((a, b)); ignored.Add((b, a)); }
			else { ignored.Remove((a, b)); ignored.Remove((b, a)); }
		}

		static IEnumerable<Collider> Live()
		{
			return Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<Collider>().Where(c => c.enabled);
		}

		/// <summary>The solid colliders that block this one.</summary>
		internal static IEnumerable<Collider> Solids(Collider self)
		{
			return Live().Where(c => c != self && !c.isTrigger && !ignored.Contains((self, c)));
		}

		internal static bool Overlap(Vector3 aMin, Vector3 aMax, Vector3 bMin, Vector3 bMax)
		{
			const float e = 0.001f;
			return aMin.x < bMax.x - e && bMin.x < aMax.x - e && aMin.y < bMax.y - e && bMin.y < aMax.y - e
				&& aMin.z < bMax.z - e && bMin.z < aMax.z - e;
		}

		/// <summary>Sends OnTriggerEnter to both objects of each pair that newly overlaps.</summary>
		internal static void Step()
		{
			List<Collider> live = Live().ToList();
			HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < live.Count; i++)
				for (int j = i + 1; j < live.Count; j++)
				{
					Collider a = live[i], b = live[j];
					// No Rigidbody is needed, and there is no OnTriggerStay or OnTriggerExit;
					// Unity sends trigger messages only when one of the pair has a Rigidbody or
					// CharacterController, and sends all three kinds.
					if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && !ignored.Contains((a, b))
						&& Overlap(a.min, a.max, b.min, b.max))
						now.Add((a, b));
				}
			HashSet<(Collider, Collider)> before = touching;
			touching = now;
			foreach ((Collider a, Collider b) in now)
			{
				if (before.Contains((a, b))) continue;
				Enter(a, b);
				Enter(b, a);
			}
		}

		static void Enter(Collider self, Collider other)
		{
			if (self.live && other.live) self.gameObject.Deliver("OnTriggerEnter", other, true);
		}

		public static bool Raycast(Ray ray, out RaycastHit hit) { return Raycast(ray, out hit, float.PositiveInfinity, DefaultRaycastLayers); }
		public static bool Raycast(Ray ray, out RaycastHit hit, float distance) { return Raycast(ray, out hit, distance, DefaultRaycastLayers); }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit) { return Raycast(new Ray(origin, direction), out hit); }

		public static bool Raycast(Ray ray, out RaycastHit hit, float distance, int layerMask)
		{
			return SphereCast(ray.origin, 0, ray.direction, out hit, distance, layerMask);
		}

		/// <summary>The nearest hit; colliders that the sphere already overlaps at the start are not hit.</summary>
		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hit, float distance, int layerMask)
		{
			hit = Cast(new Ray(origin, direction), radius, distance, layerMask).Where(h => h.distance > 0).FirstOrDefault();
			return hit.collider != null;
		}

		/// <summary>Every hit along the sweep, nearest first; colliders overlapped at the start come at distance 0.</summary>
		public static RaycastHit[] SphereCastAll(Ray ray, float radius, float distance, int layerMask)
		{
			return Cast(ray, radius, distance, layerMask).ToArray();
		}

		static IEnumerable<RaycastHit> Cast(Ray ray, float radius, float distance, int layerMask)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			Vector3 grow = new Vector3(radius, radius, radius);
			// Triggers are always skipped here; in Unity casts hit triggers by default unless
			// queriesHitTriggers is turned off.
			foreach (Collider c in Live().Where(c => !c.isTrigger && (layerMask & (1 << c.gameObject.layer)) != 0))
			{
				Vector3 low = c.min - grow, high = c.max + grow;
				float enter = 0, exit = float.PositiveInfinity;
				bool miss = false;
				for (int axis = 0; axis < 3 && !miss; axis++)
				{
					float o = Get(ray.origin, axis), d = Get(ray.direction, axis), lo = Get(low, axis), hi = Get(high, axis);
					if (Math.Abs(d) < 1e-8f) { miss = o < lo || o > hi; continue; }
					float t1 = (lo - o) / d, t2 = (hi - o) / d;
					enter = Math.Max(enter, Math.Min(t1, t2));
					exit = Math.Min(exit, Math.Max(t1, t2));
					miss = enter > exit;
				}
				if (miss || enter > distance) continue;
				hits.Add(new RaycastHit { collider = c, distance = enter, point = ray.origin + ray.direction * enter });
			}
			return hits.OrderBy(h => h.distance);
		}

		static float Get(Vector3 v, int axis) { return axis == 0 ? v.x : axis == 1 ? v.y : v.z; }
	}
}
