using UnityEngine;

/// <summary>
/// Base of Player and Enemy: caches the parts both use and keeps the animator state current.
/// </summary>
public class Character : MonoBehaviour {
	
	public int hp;
	public int maxHp;
	
	protected Transform myTransform;
	protected CharacterController controller;
	protected Animator anim;
	protected AnimatorStateInfo currentState;
	protected bool hitable = true;
	
	protected virtual void Awake () {
		myTransform = transform;
		controller = GetComponent<CharacterController>();
		anim = GetComponent<Animator>();
	}
	
	protected virtual void Update () {
		currentState = anim.GetCurrentAnimatorStateInfo(0);
	}
	
	// Direction on the ground plane, from one point to another.
	public Vector3 GetDirection(Vector3 from, Vector3 to){
		Vector3 direction = to - from;
		direction.y = 0;
		return direction.normalized;
	}
	
	// Distance on the ground plane, both points taken at the given height.
	public float GetDistance(Vector3 a, Vector3 b, float height){
		a.y = height;
		b.y = height;
		return Vector3.Distance(a, b);
	}
	
	public Vector3 GetNormalizedForward(float distance){
		return myTransform.forward.normalized * distance;
	}
}
