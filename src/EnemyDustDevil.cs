/// <summary>
/// 此腳本為 "旋風哥布林" 的專屬行為
/// </summary>

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Goblin enemy that takes player hits, dies, or staggers back, and picks its next action from a
/// looping decision coroutine. A hit subtracts damage, flashes the main colour and stops every
/// coroutine, so any running action or pending restart is cancelled. At zero or less hp it shuts
/// off its body particles, ignores the player's collider, leaves its manager and clears the
/// player's lock-on. Otherwise it retreats and plays Hurt. OnHurt and the wait branches restart
/// MainDetect through StartMainDetect, which ends the loop once the player or this enemy is dead.
/// </summary>
public class EnemyDustDevil : Enemy {
	/// <summary>
	/// 旋風
	/// </summary>
	public GameObject attackArea;
	/// <summary>
	/// 身上發光的粒子 
	/// </summary>
	public GameObject[] bodyParticles; 
	/// <summary>
	/// 怪物聲音
	/// </summary>
	public SFXPlayer soundRoar;
	/// <summary>
	/// 右手的位置
	/// </summary>
	public Transform rightHand;
	/// <summary>
	/// 故意用與主物件相同名稱的變數，要取用此變數，請使用 EnemyDustDevil.fx來取得，這樣只會存在一份靜態變數
	/// </summary>
	static Dictionary<string, int> fx;
	/// <summary>
	/// Compared against currentState.nameHash so that a hit landing during the Dead state does not
	/// start a retreat or replay Hurt.
	/// </summary>
	private static int deadState = Animator.StringToHash("Base Layer.Dead");
	protected override void Start() {
		base.Start();
	}

	/// <summary>
	/// 與攻擊進入碰撞區時的行為
	/// </summary>
	/// <param name="other"></param>
	void OnTriggerEnter(Collider other) {
		if(other.CompareTag("PlayerAttack")) {
			using(Attack attack = other.GetComponent<Attack>()) {
				// Stopping all coroutines also cuts Attack off before it can disable attackArea,
				// so the area is switched off by hand two lines below.
				this.StopAllCoroutines();
				anim.SetFloat("Run", 0);
				attackArea.SetActive(false);
				myTransform.forward = this.GetDirection(myTransform.position, player.position);
				SetHurtParticle(3);
				// hp may go below zero, which is why the death test below is <= 0 and not == 0.
				hp -= attack.attackInfo.Damage();
				StartCoroutine(SetRender("_MainColor", orgColor, hurtColor, 0.05f));
				if(hp <= 0) {
					// Lets the player's controller walk through the body once it is dead.
					Physics.IgnoreCollision(controller, Player.Instance.GetPlayerController());
					if(manager != null) {
						manager.RemoveElement(this);
					}
					for(int i = 0; i < bodyParticles.Length; i++) {
						bodyParticles[i].SetActive(false);
					}
					isAlive = false;
					anim.Play("Dead", 0, 0);
					anim.SetTrigger("Dead");
					//▼▼▼▼▼▼▼▼▼▼▼▼▼▼以下為讓玩家解除自動鎖定▼▼▼▼▼▼▼▼▼▼▼▼▼▼
					if(Player.Instance.GetPlayerAttackTarget() == myTransform) {
						Player.Instance.SetPlayerAttackTarget(null);
					}
					//▲▲▲▲▲▲▲▲▲▲▲▲▲▲以上為讓玩家解除自動鎖定▲▲▲▲▲▲▲▲▲▲▲▲▲▲
				}
				else if(!currentState.nameHash.Equals(deadState)) {
					SetMove(0);
					// Retreat runs five Move steps, one per fixedDeltaTime wait, along the
					// direction given by the attack's retreatDegree.
					StartCoroutine(SetRetreat(5, attack.attackInfo.retreatDegree));
					anim.Play("Hurt", 0, 0);
				}
			}
  }
	}

	/// <summary>
	/// Same hit handling as OnTriggerEnter, but it takes an AttackInfo directly and leaves the Run
	/// float unchanged.
	/// </summary>
	private void TriggerEvent(AttackInfo info) {
		this.StopAllCoroutines();
		attackArea.SetActive(false);
		myTransform.forward = this.GetDirection(myTransform.position, player.position);
		SetHurtParticle(3);
		hp -= info.Damage();
		StartCoroutine(SetRender("_MainColor", orgColor, hurtColor, 0.05f));
		if(hp <= 0) {
			Physics.IgnoreCollision(controller, Player.Instance.GetPlayerController());
			if(manager != null) {
				manager.RemoveElement(this);
			}
			for(int i = 0; i < bodyParticles.Length; i++) {
				bodyParticles[i].SetActive(false);
			}
			isAlive = false;
			anim.Play("Dead", 0, 0);
			anim.SetTrigger("Dead");
			if(Player.Instance.GetPlayerAttackTarget() == myTransform) {
				Player.Instance.SetPlayerAttackTarget(null);
			}
		}
		else if(!currentState.nameHash.Equals(deadState)) {
			SetMove(0);
			StartCoroutine(SetRetreat(5, info.retreatDegree));
			anim.Play("Hurt", 0, 0);
		}
	}

	private void OnHurt() {
        anim.SetBool("Standby", true);
		for(int i = 0; i < bodyParticles.Length; i++) {
			bodyParticles[i].SetActive(true);
		}
		// Resumes the decision loop half a second later, after the hurt reaction.
		StartMainDetect(0.5f);
	}

	private void OnDead() {
		for(int i = 0; i < bodyParticles.Length; i++) {
			bodyParticles[i].SetActive(false);
		}
	}

	/// <summary>
	/// The coroutine is started by name, and it only starts while both the player and this enemy
	/// are alive.
	/// </summary>
	void StartMainDetect(float delayTime) {
		if(!GameManager.Instance.isPlayerDead && isAlive)
			StartCoroutine("MainDetect", delayTime);
		else
			StopAllCoroutines();
	}

	void SetAttackArea(GameObject obj) {
		Ray ray = new Ray(rightHand.position, Vector3.down);
		RaycastHit hit;
		GameObject go;
		// Casts 10 units down from the right hand so the spawned object sits on the ground. With
		// no hit it spawns at the hand instead, and each copy is destroyed after 2 seconds.
		if(Physics.Raycast(ray, out hit, 10)) {
			go = Instantiate(obj, hit.point, myTransform.rotation) as GameObject;
		}
		else {
			go = Instantiate(obj, rightHand.position, myTransform.rotation) as GameObject;
		}
		Destroy(go, 2f);
	}

	void Init() {
		for(int i = 0; i < bodyParticles.Length; i++) {
			bodyParticles[i].SetActive(true);
		}
	}

	/// <summary>
	/// 撥放聲音_字串為"sound" + 音效名稱
	/// </summary>
	/// <param name="msg"></param>
	void PlaySFX(string msg) {
		// Only "roar" is handled; any other name just logs a warning.
		switch(msg) {
			case "roar":
				soundRoar.Play();
				break;
			default:
				Debug.LogWarning("The sound '" + msg + "' doesn't exit.");
				break;
		}
	}

	private IEnumerator MainDetect(float delayTime) {
		yield return new WaitForSeconds(delayTime);
		do {
			// Any distance up to 22 always ends in a dodge (75%) or a 2-4 second wait, then the
			// loop breaks; a wait reruns MainDetect after 0.5 seconds
			// while the player and this enemy live.
			if(distance <= 22) {
				int ran = GetRandomValue(1, 100);
				if(ran >= 1 && ran <= 75) {
					StartCoroutine(RotateAndAct("Dodge", 10f));
				}
				else if(ran > 75 && ran <= 100) {
					anim.SetBool("Standby", true);
					StartCoroutine("Rotate", 20f);
					StartCoroutine(StaticFunction.DelayAction(GetRandomValue(2f, 4f), () => {
						StopAllCoroutines();
						StartMainDetect(0.5f);
					}));
				}
				break;
			}
			else if(distance > 22 && distance <= 50 && angle <= 80f) {
				int ran = GetRandomValue(1, 100);
				if(ran >= 1 && ran <= 50) {
					StartCoroutine(CloseAndAct("Attack", 22, 15f));
				}
				else if(ran > 50 && ran <= 100) {
					anim.SetBool("Standby", true);
					StartCoroutine("Rotate", 20f);
					StartCoroutine(StaticFunction.DelayAction(GetRandomValue(2f, 4f), () => {
						StopAllCoroutines();
						StartMainDetect(0.5f);
					}));
				}
				break;
			}
			else if(anim.GetBool("Standby")) {
				int ran = GetRandomValue(1, 100);
				if(ran >= 1 && ran <= 80) {
					StartCoroutine(CloseAndAct("Attack", 22, 10));
				}
				else if(ran > 80 && ran <= 100) {
					anim.SetBool("Standby", true);
					StartCoroutine("Rotate", 20f);
					StartCoroutine(StaticFunction.DelayAction(GetRandomValue(2f, 4f), () => {
						StopAllCoroutines();
						StartMainDetect(0.5f);
					}));
				}
				break;
			}

			yield return new WaitForSeconds(Time.fixedDeltaTime);
		}
		while(true);
	}

	/// <summary>
	/// Turns the whirlwind area on for the given seconds, then off.
	/// </summary>
	private IEnumerator Attack(float duration) {
		attackArea.SetActive(true);
		yield return new WaitForSeconds(duration);
		attackArea.SetActive(false);
	}

	private IEnumerator SetRetreat(int duration, float degree) {
		// With the controller disabled, the retreat does nothing.
		if(controller.enabled) {
			for(int i = 0; i < duration; i++) {
				controller.Move(GetNormalizedForward(degree) * Time.fixedDeltaTime);
				yield return new WaitForSeconds(Time.fixedDeltaTime);
			}
		}
	}


}
