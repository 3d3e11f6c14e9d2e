/*
 * Drives a spider enemy built on Enemy: it takes damage from player attacks, plays hurt or death
 * reactions, and picks its next action with a random roll weighted by distance and angle to the
 * player. Damage arrives either from a collider tagged "PlayerAttack" or through TriggerEvent with
 * an AttackInfo, and both paths stop all running coroutines, including the decision loop.
 * MainThread starts one action and exits, and the standby choice restarts it through
 * ReStartMainThread after three to five seconds. Once the player is dead or the spider is not
 * alive, ReStartMainThread stops every coroutine instead.
 */
using System.Collections;
using UnityEngine;

public class EnemyBigSpider : Enemy {

	[SerializeField]
	GameObject attack;
	
	/// <summary>
	/// Hashed once so the hurt branch can skip its reaction while the animator is already in the
	/// Dead state.
	/// </summary>
	private static int deadState = Animator.StringToHash("Base Layer.Dead");

	protected override void Start () {

		base.Start ();
	}

	private void OnTriggerEnter (Collider other) {

		if (other.CompareTag ("PlayerAttack")) {

			using (var attackComponent = other.GetComponent<Attack>()) {

				// The attack object is hidden first so a hit cancels the spider's own attack.
				attack.SetActive (false);

				StopAllCoroutines ();

				myTransform.forward = GetDirection (myTransform.position, player.position);
				SetHurtParticle (3.0f);
				hp -= attackComponent.attackInfo.Damage ();
				StartCoroutine (SetRender ("_MainColor", orgColor, hurtColor, 0.05f));

				// On zero or less, the spider stops colliding with the player, leaves its manager
				// and clears itself as the player's attack target.
				if (hp <= 0) {

					Physics.IgnoreCollision (controller, Player.Instance.GetPlayerController (), true);
					if (manager != null) { manager.RemoveElement (this); }

					isAlive = false;
					anim.Play ("Dead", 0, 0);
					anim.SetTrigger ("Dead");

					if (Player.Instance.GetPlayerAttackTarget () == myTransform) { Player.Instance.SetPlayerAttackTarget (null); }

				} else if (!currentState.nameHash.Equals (deadState)) {

					SetMove (0.0f);
					StartCoroutine (SetRetreat (5, attackComponent.attackInfo.retreatDegree));
					anim.Play ("Hurt", 0, 0);
				}
			}
		}
	}

	/// <summary>
	/// Applies the same hit handling as OnTriggerEnter, but from an AttackInfo passed in directly
	/// rather than one read from a collider.
	/// </summary>
	private void TriggerEvent (AttackInfo info) {

		attack.SetActive (false);

		StopAllCoroutines ();

		myTransform.forward = GetDirection (myTransform.position, player.position);
		SetHurtParticle (3.0f);
		hp -= info.Damage ();
		StartCoroutine (SetRender ("_MainColor", orgColor, hurtColor, 0.05f));

		if (hp <= 0) {

			Physics.IgnoreCollision (controller, Player.Instance.GetPlayerController (), true);
			if (manager != null) { manager.RemoveElement (this); }

			isAlive = false;
			anim.Play ("Dead", 0, 0);
			anim.SetTrigger ("Dead");

			if (Player.Instance.GetPlayerAttackTarget () == myTransform) { Player.Instance.SetPlayerAttackTarget (null); }

		} else if (!currentState.nameHash.Equals (deadState)) {

			SetMove (0.0f);
			StartCoroutine (SetRetreat (5, info.retreatDegree));
			anim.Play ("Hurt", 0, 0);
		}
	}

	IEnumerator MainThread (float delay) {

		yield return new WaitForSeconds (delay);

		while (true) {

			// The roll is split into ranges: for example, ran 45 at distance 15 and angle 60 lands
			// in the 41–100 standby band of the second branch.
			int ran = GetRandomValue (1, 100);

			if (distance <= 10.0f) {
				
				if (ran >= 1 && ran <= 30) { StartCoroutine (RotateAndAct ("Attack", 10)); }

				else if (ran >= 31 && ran <= 60) { StartCoroutine (RotateAndAct ("Dodge", 10)); }

				else if (ran >= 61 && ran <= 100) {

					anim.SetBool ("Standby", true);

					StartCoroutine ("Rotate", 20.0f);

					StartCoroutine (StaticFunction.DelayAction (GetRandomValue (3.0f, 5.0f), () => {

						// Clears the Rotate coroutine and any others before the decision loop
						// begins again.
						StopAllCoroutines ();
						ReStartMainThread (0);
					}));
				}

				// Each matched branch exits the loop, so the loop only repeats, once per fixed
				// step, while the player is beyond 50 units or out of the 90 degree angle and
				// Standby is false.
				break;

			} else if (distance > 10.0f && distance <= 20.0f && angle <= 90.0f) {

				if (ran >= 1 && ran <= 30) { StartCoroutine (CloseAndAct ("Attack", 10.0f, 10)); }

				else if (ran >= 31 && ran <= 40) { StartCoroutine (RotateAndAct ("Dodge", 10)); }

				else if (ran >= 41 && ran <= 100) {

					anim.SetBool ("Standby", true);

					StartCoroutine ("Rotate", 20.0f);

					StartCoroutine (StaticFunction.DelayAction (GetRandomValue (3.0f, 5.0f), () => {

						StopAllCoroutines ();
						ReStartMainThread (0);
					}));
				}

				break;

			} else if (distance > 20.0f && distance <= 50.0f && angle <= 90.0f) {

				if (ran >= 1 && ran <= 40) { StartCoroutine (CloseAndAct ("Attack", 10.0f, 10)); }

				else if (ran >= 41 && ran <= 100) {

					anim.SetBool ("Standby", true);

					StartCoroutine ("Rotate", 20.0f);

					StartCoroutine (StaticFunction.DelayAction (GetRandomValue (3.0f, 5.0f), () => {

						StopAllCoroutines ();
						ReStartMainThread (0);
					}));
				}

				break;

			} else if (anim.GetBool ("Standby")) {

				if (ran >= 1 && ran <= 50) { StartCoroutine (CloseAndAct ("Attack", 10.0f, 10)); }

				else if (ran >= 51 && ran <= 100) {

					anim.SetBool ("Standby", true);

					StartCoroutine ("Rotate", 20.0f);

					StartCoroutine (StaticFunction.DelayAction (GetRandomValue (3.0f, 5.0f), () => {

						StopAllCoroutines ();
						ReStartMainThread (0);
					}));
				}

				break;
			}

			yield return new WaitForSeconds (Time.fixedDeltaTime);
		}
	}

	void ReStartMainThread (float delay) {

		// Starts the coroutine by name so StopCoroutine and StartCoroutine calls that use the
		// string can find it.
		if (!GameManager.Instance.isPlayerDead && isAlive) { StartCoroutine ("MainThread", delay); }
		else { StopAllCoroutines (); }
	}

	void OnHurtEnd () {

		// Restores the original colour in case the hurt flash left another one set.
		anim.SetBool ("Standby", true);
		render.material.SetColor ("_MainColor", orgColor);
	}

	void OnDeadEnd () { /* just sit here... not deleting events ...*/ }

	void ResetRotate () { StopCoroutine ("Rotate"); }

	/// <summary>
	/// The attack object stays active for duration seconds, then turns off again.
	/// </summary>
	void SetAttackArea (float duration) { StartCoroutine ("AttackCoroutine", duration); }

	IEnumerator AttackCoroutine (float duration) {

		attack.SetActive (true);
		yield return new WaitForSeconds (duration);
		attack.SetActive (false);
	}

	IEnumerator SetRetreat (int duration, float degree) {

		// The controller is checked only once, so the retreat is skipped entirely when it is
		// disabled at the start; with duration 5 it moves for five fixed steps.
		if (controller.enabled) {

			for (int i = 0; i < duration; i++) {

				controller.Move (GetNormalizedForward (degree) * Time.fixedDeltaTime);

				yield return new WaitForSeconds (Time.fixedDeltaTime);
			}
		}
	}
}
