/*
 * Drives a skull enemy that spawns frozen on the first frame of its Appear animation and then runs
 * a range-based decision loop. Start pauses the animator and launches MainDetect. MainDetect polls
 * every fixed step until the player enters one of its bands, then either wakes the skull or picks
 * a random action and ends. Hits arrive through OnTriggerEnter or TriggerEvent; these stop every
 * coroutine, subtract damage and branch into death or a hurt retreat. OnHurt and the DelayAction
 * callbacks restart the loop through StartMainDetect, and the shared isAlive flag gates those
 * restarts.
 */
using UnityEngine;
using System.Collections;

public class EnemyForestSkull : Enemy
{
    /// <summary>
    /// Hit volume that is on only during the Attack coroutine's window and is forced off whenever
    /// the skull takes a hit.
    /// </summary>
    public GameObject attackArea;
    /// <summary>
    /// Effect objects that are shown while the skull is active and hidden once hp reaches zero.
    /// </summary>
    public GameObject[] bodyParticles;

    /// <summary>
    /// Hash of the full state path, compared with currentState.nameHash so that a hit landing while
    /// the Dead state plays does not replay Hurt.
    /// </summary>
    static int deadState = Animator.StringToHash("Base Layer.Dead");

    protected override void Start()
    {
        base.Start();

        // Playing from time 0 and then setting speed to 0 holds the skull on Appear's first frame
        // until MainDetect wakes it or a hit sets speed back to 1.
        anim.Play("Appear", 0, 0.0f);
        anim.speed = 0.0f;

        StartCoroutine("MainDetect", 0.0f);
    }

    void OnTriggerEnter(Collider other)
    {
        if( other.CompareTag("PlayerAttack") )
        {
            using(Attack attack = other.GetComponent<Attack>())
            {
                // Triggers stay set until the animator consumes them, so clearing them here stops
                // an attack or dodge queued before the hit from firing after it.
                anim.ResetTrigger("Attack");
                anim.ResetTrigger("Dodge");

                anim.speed = 1.0f;
                // This cancels the decision loop, any pending DelayAction restart, turning and an
                // earlier retreat, so the hit reaction replaces whatever the skull was doing.
                StopAllCoroutines();
                anim.SetFloat("Run", 0.0f);

                attackArea.SetActive(false);

                myTransform.forward = GetDirection(myTransform.position, player.position);
                SetHurtParticle(3f);

                // The check below uses <= 0, so overshoot still kills: hp 3 minus damage 5 gives
                // -2 and takes the death branch.
                hp -= attack.attackInfo.Damage();
                StartCoroutine(SetRender("_MainColor", orgColor, hurtColor, 0.05f));

                if(hp <= 0)
                {
                    // Stops the corpse's controller from blocking the player's controller.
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

                    // The player's lock-on is cleared only when it points at this skull.
                    if(Player.Instance.GetPlayerAttackTarget() == myTransform)
                    {
                        Player.Instance.SetPlayerAttackTarget(null);
                    }
                }

                else if(!currentState.nameHash.Equals(deadState))
                {
                    SetMove(0f);
                    // The retreat lasts 5 fixed steps along the angle in the attack's
                    // retreatDegree.
                    StartCoroutine(SetRetreat(5, attack.attackInfo.retreatDegree));
                    anim.Play("Hurt", 0 , 0.0f);
                }
            }
        }
    }

    /// <summary>
    /// Handles damage delivered as an AttackInfo rather than through a collider, with the same
    /// death and hurt branches as OnTriggerEnter.
    /// </summary>
    void TriggerEvent(AttackInfo info)
    {
        anim.ResetTrigger("Attack");
        anim.ResetTrigger("Dodge");

        anim.speed = 1.0f;
        StopAllCoroutines();

        attackArea.SetActive(false);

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

        else if(!currentState.nameHash.Equals(deadState))
        {
            SetMove(0f);
            StartCoroutine(SetRetreat(5, info.retreatDegree));
            anim.Play("Hurt", 0 , 0.0f);
        }
    }

    /// <summary>
    /// Marks the skull alive, restores its body effects and resumes detection after half a second.
    /// </summary>
    void OnHurt()
    {
        isAlive = true;
        anim.SetBool("Standby", true);

        foreach(GameObject obj in bodyParticles)
        {
            obj.SetActive(true);
        }

        StartMainDetect(0.5f);
    }

    /// <summary>
    /// The loop is restarted only while both the player and this skull are alive; otherwise every
    /// coroutine is stopped, so nothing further is scheduled.
    /// </summary>
    void StartMainDetect(float delayTime)
    {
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
        // Opens the attack volume for one fixed step; at a fixedDeltaTime of 0.02 it stays active
        // for 0.02 seconds.
        StartCoroutine("Attack", Time.fixedDeltaTime);
    }

    void Init()
    {
        foreach(GameObject obj in bodyParticles)
        {
            obj.SetActive(true);
        }

        audio.Play();
    }

    /// <summary>
    /// Bands are checked in order: within 15 units; then 15 to 55 units with angle at most 90; then
    /// any position once Standby is set. If none match, the loop waits a fixed step and retries.
    /// </summary>
    IEnumerator MainDetect(float delayTime)
    {
        yield return new WaitForSeconds(delayTime);

        while(true)
        {
            if(distance <= 15f)
            {
                // On a frozen skull the first matching pass only wakes it and resumes the
                // animator, and no action is chosen before the loop ends.
                if(!isAlive)
                {
                    anim.SetBool("Standby", true);
                    isAlive = true;
                    anim.speed = 1.0f;
                    yield break;
                }
                // The roll splits as 1–30 attack, 31–40 dodge and 41–100 idle turning; for
                // example, 35 gives a dodge.
                int ran = GetRandomValue(1, 100);

                if(ran >= 1 && ran <= 30)
                {
                    StartCoroutine(RotateAndAct("Attack", 15f));
                }
                
                else if(ran > 30 && ran <= 40)
                {
                    StartCoroutine(RotateAndAct("Dodge", 15f));
                }
                
                else if(ran > 40 && ran <= 100)
                {
                    anim.SetBool("Standby", true);
                    StartCoroutine("Rotate", 20f);

                    // The wait ends by stopping the turn and starting MainDetect again with no
                    // delay, while the player and this skull live.
                    StartCoroutine(StaticFunction.DelayAction(GetRandomValue(2f, 4f), () =>
                    {
                        StopAllCoroutines();
                        StartMainDetect(0.0f);
                    }));
                }

                yield break;
            }

            else if(distance > 15f && distance <= 55f && angle <= 90f)
            {
                if(!isAlive)
                {
                    anim.SetBool("Standby", true);
                    isAlive = true;
                    anim.speed = 1.0f;
                    yield break;
                }
                // In this band a roll of 1–30 closes in to attack, and anything higher turns in
                // place for 2 to 4 seconds.
                int ran = GetRandomValue(1, 100);

                if(ran >= 1 && ran <= 30)
                {
                    StartCoroutine(CloseAndAct("Attack", 15f, 15f));
                }
                
                else if(ran > 30 && ran <= 100)
                {
                    anim.SetBool("Standby", true);
                    StartCoroutine("Rotate", 20f);

                    StartCoroutine(StaticFunction.DelayAction(GetRandomValue(2f, 4f), () =>
                    {
                        StopAllCoroutines();
                        StartMainDetect(0.0f);
                    }));
                }

                yield break;
            }

            else if(anim.GetBool("Standby"))
            {
                if(!isAlive)
                {
                    anim.SetBool("Standby", true);
                    isAlive = true;
                    anim.speed = 1.0f;
                    yield break;
                }

                // This branch is reached at any distance or angle once Standby is true, and it
                // splits evenly between closing in to attack and turning in place.
                int ran = GetRandomValue(1, 100);

                if(ran >= 1 && ran <= 50)
                {
                    StartCoroutine(CloseAndAct("Attack", 15f, 15f));
                }
                
                else if(ran > 50 && ran <= 100)
                {
                    anim.SetBool("Standby", true);
                    StartCoroutine("Rotate", 20f);

                    StartCoroutine(StaticFunction.DelayAction(GetRandomValue(2f, 4f), () =>
                    {
                        StopAllCoroutines();
                        StartMainDetect(0.0f);
                    }));
                }

                yield break;
            }

            yield return new WaitForSeconds(Time.fixedDeltaTime);
        }
    }

    IEnumerator Attack(float duration)
    {
        attackArea.SetActive(true);
        yield return new WaitForSeconds(duration);
        attackArea.SetActive(false);
    }

    /// <summary>
    /// The duration counts fixed steps, not seconds: 5 steps at a fixedDeltaTime of 0.02 move for
    /// about 0.1 seconds, covering 0.1 times the length of GetNormalizedForward's vector. Nothing
    /// moves if the controller is disabled.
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
