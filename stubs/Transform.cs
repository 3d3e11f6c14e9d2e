// Stand-in for the Unity engine (UnityEngine): Transform, with a parent and children, no scale.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		Vector3 local;
		Quaternion localRot = Quaternion.identity;
		Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();

		/// <summary>Setting the parent keeps the world position and rotation, as in Unity.</summary>
		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				Vector3 p = position;
				Quaternion r = rotation;
				SetParentLocal(value);
				position = p;
				rotation = r;
			}
		}

		internal void SetParentLocal(Transform value)
		{
			if (parentTransform != null) parentTransform.children.Remove(this);
			parentTransform = value;
			if (value != null) value.children.Add(this);
		}

		public Vector3 localPosition { get { return local; } set { local = value; } }
		public Quaternion localRotation { get { return localRot; } set { localRot = value; } }

		public Vector3 position
		{
			get { return parentTransform == null ? local : parentTransform.position + parentTransform.rotation * local; }
			set { local = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position); }
		}

		public Quaternion rotation
		{
			get { return parentTransform == null ? localRot : parentTransform.rotation * localRot; }
			set { localRot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }

		public void LookAt(Vector3 worldPosition) { forward = worldPosition - position; }
	}
}
