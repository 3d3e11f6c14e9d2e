/*
 * Controls a spider enemy that reacts to player attacks, follows named trigger markers, and picks
 * actions in MainThread by range bands and random rolls. Each loop pass either starts an action
 * and ends, or waits a fixed step. Idle turns schedule a restart through ReStartMainThread, which
 * proceeds only while the player and the spider are alive. Both hit paths disable the attack
 * volume and stop every coroutine before applying damage. They then either kill the spider and
 * detach it from its manager and the player's target, or play Hurt with a short retreat. OnHurtEnd
 * resets Standby and the material colour afterwards.
 */
using UnityEngine;
using System.Collections;

public class EnemySpider : Enemy
{
    /// <summary>
    /// Attack volume that AttackCoroutine switches on for a given time and hit handling forces off.
    /// </summary>
    [SerializeField]
    GameObject attack;

    /// <summary>
    /// Full-path hash matched against currentState.nameHash so that Hurt is not replayed once the
    /// Dead state is playing.
    /// </summary>
    static int deadState = Animator.StringToHash("Base Layer.Dead");
 
    protected override void Start()
    {
        base.Start();
    }

    void OnTriggerEnter(Collider other)
    {
        if( other.CompareTag("PlayerAttack") )
        {
            using(Attack attackComponent = other.GetComponent<Attack>())
            {
                // The attack volume is turned off first, so an attack cut short by the hit cannot
                // leave it active.
                attack.SetActive(false);
                StopAllCoroutines();

                myTransform.forward = GetDirection(myTransform.position, player.position);
                SetHurtParticle(3f);
                
                // Damage may overshoot: hp 4 with damage 6 gives -2, which still enters the death
                // branch.
                hp -= attackComponent.attackInfo.Damage();
                StartCoroutine(SetRender("_MainColor", orgColor, hurtColor, 0.05f));

                if(hp <= 0)
                {
                    // Stops the dead spider's controller from colliding with the player's
                    // controller.
                    Physics.IgnoreCollision(controller, Player.Instance.GetPlayerController(), true);

                    if(manager != null)
                    {
                        manager.RemoveElement(this);
                    }

                    isAlive = false;
                    anim.Play("Dead", 0, 0.0f);
                    anim.SetTrigger("Dead");

                    // The player's target is cleared only if it is this spider.
                    if(Player.Instance.GetPlayerAttackTarget() == myTransform)
                    {
                        Player.Instance.SetPlayerAttackTarget(null);
                    }
                }

                else if(!currentState.nameHash.Equals(deadState))
                {
                    // The spider halts, retreats for 5 fixed steps along the attack's
                    // retreatDegree and replays Hurt from its start.
                    SetMove(0f);
                    StartCoroutine(SetRetreat(5, attackComponent.attackInfo.retreatDegree));
                    anim.Play("Hurt", 0 , 0.0f);
                }
            }  
        }

        else if(other.name == "Spider Jump")
        {
            anim.SetTrigger("Jump");
        }

        else if(other.name == "Spider Turn")
        {
            myTransform.forward = other.transform.forward;
        }
    }

    IEnumerator MainThread(float delay)
    {
        yield return new WaitForSeconds(delay);
        
        while(true)
        {
            // The roll is drawn once per pass, before the range checks, so one value decides
            // whichever band matches.
            int ran = GetRandomValue(1, 100);

            // Within 8 units: rolls of 1–30 attack, 31–60 dodge and 61–100 turn in place for 3 to
            // 5 seconds. For example, a roll of 45 gives a dodge.
            if(distance <= 8f)
            {
                if(ran >= 1 && ran <= 30)
                {
                    StartCoroutine(RotateAndAct("Attack", 10f));
                }
                
                else if(ran >= 31 && ran <= 60)
                {
                    StartCoroutine(RotateAndAct("Dodge", 10f));
                }

                else if(ran >= 61 && ran <= 100)
                {
                    anim.SetBool("Standby", true);
                    StartCoroutine("Rotate", 20f);

                    StartCoroutine(StaticFunction.DelayAction(GetRandomValue(3f, 5f), () =>
                    {
                        StopAllCoroutines();
                        ReStartMainThread(0f);
                    }));
                }
                yield break;
            }
              
            else if(distance > 8f && distance <= 20f && angle <= 90f)
            {
                if(ran >= 1 && ran <= 30)
                {
                    StartCoroutine(CloseAndAct("Attack", 8f, 10f));
                }
                
                else if(ran >= 31 && ran <= 40)
                {
                    StartCoroutine(RotateAndAct("Dodge", 10f));
                }

                else if(ran >= 41 && ran <= 100)
                {
                    anim.SetBool("Standby", true);
                    StartCoroutine("Rotate", 20f);

                    StartCoroutine(StaticFunction.DelayAction(GetRandomValue(3f, 5f), () =>
                    {
                        StopAllCoroutines();
                        ReStartMainThread(0f);
                    }));
                }
                yield break;
            }

            else if(distance > 20f && distance <= 50f && angle <= 90f)
            {
                if(ran >= 1 && ran <= 40)
                {
                    StartCoroutine(CloseAndAct("Attack", 8f, 10f));
                }
                
                else if(ran >= 41 && ran <= 100)
                {
                    anim.SetBool("Standby", true);
                    StartCoroutine("Rotate", 20f);

                    StartCoroutine(StaticFunction.DelayAction(GetRandomValue(3f, 5f), () =>
                    {
                        StopAllCoroutines();
                        ReStartMainThread(0f);
                    }));
                }
                yield break;
            }

            else if(anim.GetBool("Standby"))
            {
                if(ran >= 1 && ran <= 50)
                {
                    StartCoroutine(CloseAndAct("Attack", 8f, 10f));
                }
                
                else if(ran >= 51 && ran <= 100)
                {
                    anim.SetBool("Standby", true);
                    StartCoroutine("Rotate", 20f);

                    StartCoroutine(StaticFunction.DelayAction(GetRandomValue(3f, 5f), () =>
                    {
                        StopAllCoroutines();
                        ReStartMainThread(0f);
                    }));
                }
                yield break;
            }

            // Nothing matched, so the loop retries one fixed step later.
            yield return new WaitForSeconds(Time.fixedDeltaTime);
        }
    }

    void ReStartMainThread(float delay)
    {
        // This gate restarts MainThread only when neither the player nor the spider is dead;
        // otherwise it stops every coroutine.
        if(!GameManager.Instance.isPlayerDead && isAlive)
        {
            StartCoroutine("MainThread", delay);
        }

        else
        {
            StopAllCoroutines();
        }
    }

    void ResetRotate()
    {
        // Stopping by name works because Rotate is always started with its string name in this
        // class.
        StopCoroutine("Rotate");
    }

    void SetAttackArea(float duration)
    {
        StartCoroutine("AttackCoroutine", duration);
    }
    
    /// <summary>
    /// The volume stays on for duration seconds; for example, 0.3 keeps it active for 0.3 seconds
    /// unless a hit switches it off sooner.
    /// </summary>
    IEnumerator AttackCoroutine(float duration)
    {
        attack.SetActive(true);
        yield return new WaitForSeconds(duration);
        attack.SetActive(false);
    }

    void OnHurtEnd()
    {
        anim.SetBool("Standby", true);
        // Sets the colour straight back to orgColor, ending any hurt tint even if the flash
        // coroutine was stopped.
        render.material.SetColor("_MainColor", orgColor);
    }

    void OnDeadEnd()
    {
    }

	/// <summary>
	/// Receives damage as an AttackInfo rather than through a collider, and follows the same death
	/// and hurt branches as OnTriggerEnter.
	/// </summary>
	void TriggerEvent(AttackInfo info)
    {
		attack.SetActive(false);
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

            isAlive = false;
            anim.Play("Dead", 0, 0.0f);
            anim.SetTrigger("Dead");

            if(Player.Instance.GetPlayerAttackTarget() == myTransform)
            {
                Player.Instance.SetPlayerAttackTarget(null);
            }
        }

        else if(!currentState.nameHash.Equals(deadState))
        {
            SetMove(0f);
            StartCoroutine(SetRetreat(5, info.retreatDegree));
            anim.Play("Hurt", 0 , 0.0f);
        }
	}

    /// <summary>
    /// Movement runs for duration fixed steps, so 5 steps at 0.02 seconds each last about 0.1
    /// seconds. It is skipped when the controller is disabled.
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

    /// <summary>
    /// Waits delay seconds, then starts the RotateAndAction coroutine by name with the given name.
    /// </summary>
    IEnumerator DelayRotateAndAction(float delay, string name)
    {
        yield return new WaitForSeconds(delay);
        StartCoroutine("RotateAndAction", name);
    }
}
