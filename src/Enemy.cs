using UnityEngine;
using System.Collections;

/// <summary>
/// Base of the enemy AIs: keeps the distance and angle to the player, and holds the shared moves
/// (turning, closing in, acting) and hit effects.
/// </summary>
public class Enemy : Character {
	
	public bool isAlive = true;
	public EnemyManager manager;
	public Renderer render;
	public GameObject hurtParticle;
	
	protected Transform player;
	protected float distance; // Ground distance to the player
	protected float angle; // Degrees between forward and the direction to the player
	
	protected Color orgColor = Color.white;
	protected Color hurtColor = new Color(1f, 0.3f, 0.3f, 1f);
	
	protected virtual void Start () {
		player = Player.Instance.GetPlayerTransform();
	}
	
	protected override void Update () {
		base.Update();
		distance = GetDistance(myTransform.position, player.position, 0);
		angle = Vector3.Angle(myTransform.forward, GetDirection(myTransform.position, player.position));
	}
	
	protected void SetHurtParticle(float duration){
		GameObject particle = Instantiate(hurtParticle, myTransform.position, myTransform.rotation) as GameObject;
		Destroy(particle, duration);
	}
	
	protected IEnumerator SetRender(string property, Color org, Color hurt, float duration){
		render.material.SetColor(property, hurt);
		yield return new WaitForSeconds(duration);
		render.material.SetColor(property, org);
	}
	
	// Both ends included.
	protected int GetRandomValue(int min, int max){
		return Random.Range(min, max + 1);
	}
	
	protected float GetRandomValue(float min, float max){
		return Random.Range(min, max);
	}
	
	protected void SetMove(float value){
		anim.SetFloat("Run", value);
	}
	
	/// <summary>
	/// Turns toward the player every step until stopped by name.
	/// </summary>
	protected IEnumerator Rotate(float speed){
		while(true){
			Quaternion target = Quaternion.LookRotation(GetDirection(myTransform.position, player.position));
			myTransform.rotation = Quaternion.Slerp(myTransform.rotation, target, speed * Time.deltaTime);
			yield return new WaitForSeconds(Time.fixedDeltaTime);
		}
	}
	
	/// <summary>
	/// Turns until the player is within targetAngle, then sets the action's trigger.
	/// </summary>
	protected IEnumerator RotateAndAct(string action, float targetAngle){
		anim.SetBool("Standby", true);
		StartCoroutine("Rotate", 20f);
		while(true){
			if(angle <= targetAngle){
				StopCoroutine("Rotate");
				SetMove(0f);
				anim.SetTrigger(action);
				yield break;
			}
			yield return new WaitForSeconds(Time.fixedDeltaTime);
		}
	}
	
	/// <summary>
	/// Closes in until the player is within targetDistance and targetAngle, then sets the action's
	/// trigger.
	/// </summary>
	protected IEnumerator CloseAndAct(string action, float targetDistance, float targetAngle){
		anim.SetBool("Standby", true);
		StartCoroutine("Rotate", 15f);
		SetMove(1f);
		while(true){
			if(distance <= targetDistance && angle <= targetAngle){
				StopCoroutine("Rotate");
				SetMove(0f);
				anim.SetTrigger(action);
				yield break;
			}
			yield return new WaitForSeconds(Time.fixedDeltaTime);
		}
	}
}
