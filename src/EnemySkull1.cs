/*
 * Drives a skull enemy that appears frozen, wakes when the player comes within range, and then
 * chooses among turning in place, dodging and attacking by weighted random rolls. Start holds the
 * animator still and starts MainDetect. Each action either ends the loop or schedules a restart
 * through StartMainDetect after a random idle time. Collider hits and TriggerEvent share one
 * damage path that cancels all running coroutines. At zero hp that path detaches the skull from
 * the player and its manager; otherwise it triggers a short retreat. SetAttackArea spawns a
 * separate attack object at the right hand instead of toggling one.
 */
using UnityEngine;
using System.Collections;

public class EnemySkull1 : Enemy 
{
    /// <summary>
    /// Prefab copied by SetAttackArea each time it is called.
    /// </summary>
    public GameObject atttackArea;
    public GameObject[] bodyParticles;
    /// <summary>
    /// Spawn point for the attack prefab.
    /// </summary>
    public Transform rightHand;

    /// <summary>
    /// Full-path hash matched against currentState.nameHash to skip the hurt reaction while the
    /// Dead state plays.
    /// </summary>
    static int deadState = Animator.StringToHash("Base Layer.Dead");

    protected override void Start()
    {
        base.Start();

        // Holding Appear at time 0 with zero speed keeps the skull still until a detection pass or
        // a hit restores speed 1.
        anim.Play("Appear", 0, 0.0f);
        anim.speed = 0.0f;

        StartCoroutine("MainDetect", 0.0f);
    }

    void OnTriggerEnter(Collider other)
    {      
        if (other.CompareTag("PlayerAttack"))
        {
            using (Attack attack = other.GetComponent<Attack>())
            {               
                anim.speed = 1.0f;
                // This stops the decision loop, turning, pending restarts and any running retreat
                // or colour flash, so the hit response starts from a clean slate.
                StopAllCoroutines();
                anim.SetFloat("Run", 0.0f);

                myTransform.forward = GetDirection(myTransform.position, player.position);
                SetHurtParticle(3f);

                // Overshooting damage still counts as death: hp 2 with damage 4 leaves -2, and the
                // <= 0 test takes the death branch.
                hp -= attack.attackInfo.Damage();
                StartCoroutine(SetRender("_MainColor", orgColor, hurtColor, 0.05f));

                if (hp <= 0)
                {
                    // After death the skull's controller no longer collides with the player's
                    // controller.
                    Physics.IgnoreCollision(controller, Player.Instance.GetPlayerController(), true);

                    if(manager != null)
                    {
                        manager.RemoveElement(this);
                    }

                    foreach(GameObject obj in bodyParticles)
                    {
                        obj.SetActive(false);
                    }

                    isAlive = false;
                    anim.Play("Dead", 0, 0.0f);
                    anim.SetTrigger("Dead");

                    // The lock-on is released only if the player was targeting this skull.
                    if(Player.Instance.GetPlayerAttackTarget() == myTransform)
                    {
                        Player.Instance.SetPlayerAttackTarget(null);
                    }
                }

                else if (!currentState.nameHash.Equals(deadState))
                {
                    // The skull stops moving, retreats for 5 fixed steps at the attack's
                    // retreatDegree and replays Hurt from its start.
                    SetMove(0f);
                    StartCoroutine(SetRetreat(5, attack.attackInfo.retreatDegree));
                    anim.Play("Hurt", 0 , 0.0f);
                }
            }
        }
    }

    void StartMainDetect(float delayTime)
    {
        // This is the single restart gate: it restarts only when neither the player nor this skull
        // is dead, and otherwise clears all coroutines.
        if(!GameManager.Instance.isPlayerDead && isAlive)
        {
            StartCoroutine("MainDetect", delayTime);
        }

        else
        {
            StopAllCoroutines();
        }
    }

    void SetAttackArea()
    {
        // Each call creates a new copy at the hand position, facing the way the skull faces.
        Instantiate(atttackArea, rightHand.position, myTransform.rotation);
    }

    void OnHurt()
    {
        // Re-marks the skull alive and restores its effects before detection resumes after 0.5
        // seconds.
        isAlive = true;
        anim.SetBool("Standby", true);

        foreach(GameObject obj in bodyParticles)
        {
            obj.SetActive(true);
        }

        StartMainDetect(0.5f);
    }
    
    void Init()
    {
        foreach (GameObject obj in bodyParticles)
        {
            obj.SetActive(true);
        }
    }

	/// <summary>
	/// Receives damage as an AttackInfo without a collider and runs the same death or hurt branches
	/// as OnTriggerEnter.
	/// </summary>
	void TriggerEvent(AttackInfo info)
	{
		anim.speed = 1.0f;
		StopAllCoroutines();

		myTransform.forward = GetDirection(myTransform.position, player.position);
		SetHurtParticle(3f);

		hp -= info.Damage();
		StartCoroutine(SetRender("_MainColor", orgColor, hurtColor, 0.05f));

		if(hp <= 0)
		{
            Physics.IgnoreCollision(controller, Player.Instance.GetPlayerController(), true);

            if(manager != null)
            {
                manager.RemoveElement(this);
            }

            foreach(GameObject obj in bodyParticles)
            {
                obj.SetActive(false);
            }

			isAlive = false;
			anim.Play("Dead", 0, 0.0f);
			anim.SetTrigger("Dead");

            if(Player.Instance.GetPlayerAttackTarget() == myTransform)
            {
                Player.Instance.SetPlayerAttackTarget(null);
            }
		}

		else if (!currentState.nameHash.Equals(deadState))
		{
			SetMove(0f);
			StartCoroutine(SetRetreat(5, info.retreatDegree));
			anim.Play("Hurt", 0 , 0.0f);
		}
	}

    IEnumerator MainDetect(float delayTime)
    {
        yield return new WaitForSeconds(delayTime);

        while (true)
        {
            // Within 15 units the skull mostly dodges: rolls of 1–30 turn in place, 31–90 dodge
            // and 91–100 attack. For example, a roll of 95 gives an attack.
            if (distance <= 15f)
            {
                // The first matching pass on a frozen skull only wakes it; the loop ends without
                // choosing an action.
                if (!isAlive)
                {
                    anim.SetBool("Standby", true);
                    isAlive = true;
                    anim.speed = 1.0f;
                    yield break;
                }

                int ran = GetRandomValue(1, 100);

                if (ran >= 1 && ran <= 30)
                {
                    anim.SetBool("Standby", true);
                    StartCoroutine("Rotate", 20f);

                    // After 1.5 to 3 seconds this stops the turn and starts a fresh detection pass
                    // at once, if the restart gate allows it.
                    StartCoroutine(StaticFunction.DelayAction(GetRandomValue(1.5f, 3.0f), () =>
                    {
                        StopAllCoroutines();
                        StartMainDetect(0.0f);
                    }));
                }

                else if (ran > 30 && ran <= 90)
                {
                    StartCoroutine(RotateAndAct("Dodge", 15f));
                }
                
                else if (ran > 90 && ran <= 100)
                {
                    StartCoroutine(RotateAndAct("Attack", 5f));
                }

                yield break;
            }

            else if (distance > 15f && distance <= 80f && angle <= 120f)
            {
                if (!isAlive)
                {
                    anim.SetBool("Standby", true);
                    isAlive = true;
                    anim.speed = 1.0f;
                    yield break;   
                }

                // Restores normal animator speed before acting, in case it was still paused.
                anim.speed = 1.0f;
                int ran = GetRandomValue(1, 100);

                if (ran >= 1 && ran <= 70)
                {
                    anim.SetBool("Standby", true);
                    StartCoroutine("Rotate", 20f);

                    StartCoroutine(StaticFunction.DelayAction(GetRandomValue(1.5f, 3.0f), () =>
                    {
                        StopAllCoroutines();
                        StartMainDetect(0.0f);
                    }));
                }

                else if (ran > 70 && ran <= 100)
                {
                    StartCoroutine(RotateAndAct("Attack", 5f));
                }

                yield break;
            }

            else if (anim.GetBool("Standby"))
            {
                if (!isAlive)
                {
                    anim.SetBool("Standby", true);
                    isAlive = true;
                    anim.speed = 1.0f;
                    yield break;    
                }

                anim.speed = 1.0f;

                int ran = GetRandomValue(1, 100);

                if (ran >= 1 && ran <= 50)
                {
                    anim.SetBool("Standby", true);
                    StartCoroutine("Rotate", 20f);

                    StartCoroutine(StaticFunction.DelayAction(GetRandomValue(1.5f, 3.0f), () =>
                    {
                        StopAllCoroutines();
                        StartMainDetect(0.0f);
                    }));
                }

                else if (ran > 50 && ran <= 100)
                {
                    StartCoroutine(CloseAndAct("Attack", 60f, 5f));
                }

                yield break;
            }

            // No band matched, so the loop checks again one fixed step later.
            yield return new WaitForSeconds(Time.fixedDeltaTime);
        }
    }

    /// <summary>
    /// Runs for duration fixed steps; with 5 steps and fixedDeltaTime 0.02 it moves for about 0.1
    /// seconds. A disabled controller skips the movement entirely.
    /// </summary>
    IEnumerator SetRetreat(int duration, float degree)
    {
        if(controller.enabled)
        {
            for(int i = 0; i < duration; ++i)
            {
                controller.Move(GetNormalizedForward(degree) * Time.fixedDeltaTime);
                yield return new WaitForSeconds(Time.fixedDeltaTime);
            }
        }
    }
}
