/*
 * Drives a melee enemy. The MainThread coroutine polls the player's distance and angle, then uses
 * a 1–100 roll to start one behaviour coroutine: hovering, turning in place, or closing in.
 * MainThread then ends. Each non-hover behaviour is paired with a 3–5 s timer that stops
 * everything and calls ReStartMainThread, while Hover restarts the loop itself, so one decision
 * cycle runs at a time. A PlayerAttack trigger cancels all coroutines and applies damage, then
 * either kills the enemy or plays Hurt; OnHurt later dodges or resumes the loop.
 */
using UnityEngine;
using System.Collections;

public class EnemyZomkey : Enemy
{
    [SerializeField]
    GameObject attack;

    //ステート
    private static int deadState = 0;

    protected override void Start()
    {
        base.Start();
        //ステートの取得
        deadState = Animator.StringToHash("Base Layer.Dead");
    }

    /// <summary>
    /// After the delay it rechecks the player every physics step until one of four bands matches,
    /// then hands control to one behaviour and ends. Bands are tried in order, so a distance of
    /// exactly 10 takes the first; beyond 40, or outside the angle limits with Standby unset, it
    /// keeps waiting.
    /// </summary>
    IEnumerator MainThread(float delay)
    {
        // A dead enemy only gets its pose restored: Dead plays from 70% of its length, the hurt
        // tint is reset, and no behaviour starts.
        if (!isAlive)
        {
            anim.Play("Dead", 0, 0.7f);
            render.material.SetColor("_MainColor", orgColor);
            yield break;
        }
        //ダメージ遅延
        yield return new WaitForSeconds(delay);
        while (true)
        {
            //10以内(攻撃or回避)
            if (distance <= 10f)
            {
                // StopAllCoroutines also ends this coroutine at its next yield, so it must run
                // before the new behaviour starts, and the branch then ends with yield break.
                StopAllCoroutines();
                SetMove(0f);
                // A roll of 1–60 hovers and 61–100 turns in place and attacks; no approach is
                // needed this close.
                int ranAction = GetRandomValue(1, 100);
                if (ranAction <= 60 && ranAction >= 1)
                {
                    StartCoroutine(Hover(5f, 8f));
                }
                else if (ranAction <= 100 && ranAction >= 61)
                {
                    // Started by string name so that StopCoroutine("RotateAndAction") or
                    // StopAllCoroutines can end it; the watchdog forces a fresh MainThread after 3
                    // to 5 seconds even if the angle is never reached, while the player and this
                    // enemy live.
                    StartCoroutine("RotateAndAction", "Attack");
                    StartCoroutine(StaticFunction.DelayAction(GetRandomValue(3f, 5f), () =>
                    {
                        StopAllCoroutines();
                        ReStartMainThread(0.3f);
                    }));
                }
                yield break;
            }
            else if ((distance > 10f && distance <= 20f) && angle < 90f)
            {
                StopAllCoroutines();
                SetMove(0f);
                // A roll of 1–60 hovers. 61–80 closes to 10 units within 15° and then fires
                // Attack. 81–100 closes to 25 units within 3° and then fires Atk_Rush; the 25-unit
                // test already holds unless the player moves away, so the rush mostly waits for
                // the 3° facing.
                int ranAction = GetRandomValue(1, 100);
                if (ranAction <= 60 && ranAction >= 1)
                {
                    StartCoroutine(Hover(5f, 8f));
                }
                else if (ranAction <= 80 && ranAction >= 61)
                {
                    StartCoroutine(CloseAndAction("Attack", 10f, 15f));
                    // CloseAndAction has no timeout, so if its distance or angle is never met,
                    // this timer ends it and restarts the loop.
                    StartCoroutine(StaticFunction.DelayAction(GetRandomValue(3f, 5f), () =>
                    {
                        StopAllCoroutines();
                        ReStartMainThread(0.3f);
                    }));
                }
                else if (ranAction <= 100 && ranAction >= 81)
                {
                    StartCoroutine(CloseAndAction("Atk_Rush", 25f, 3f));
                    StartCoroutine(StaticFunction.DelayAction(GetRandomValue(3f, 5f), () =>
                    {
                        StopAllCoroutines();
                        ReStartMainThread(0.3f);
                    }));
                }
                yield break;
            }
            else if (distance > 20f && distance <= 40f && angle <= 90f)
            {
                StopAllCoroutines();
                SetMove(0f);
                // Same split as the 10–20 band, but the rush only needs 5° of facing.
                int ranAction = GetRandomValue(1, 100);
                if (ranAction <= 60 && ranAction >= 1)
                {
                    StartCoroutine(Hover(5f, 8f));
                }
                else if (ranAction <= 80 && ranAction >= 61)
                {
                    StartCoroutine(CloseAndAction("Attack", 10f, 15f));
                    StartCoroutine(StaticFunction.DelayAction(GetRandomValue(3f, 5f), () =>
                    {
                        StopAllCoroutines();
                        ReStartMainThread(0.3f);
                    }));
                }
                else if (ranAction <= 100 && ranAction >= 81)
                {
                    StartCoroutine(CloseAndAction("Atk_Rush", 25f, 5f));
                    StartCoroutine(StaticFunction.DelayAction(GetRandomValue(3f, 5f), () =>
                    {
                        StopAllCoroutines();
                        ReStartMainThread(0.3f);
                    }));
                }
                yield break;
            }
            else if (anim.GetBool("Standby"))
            {
                StopAllCoroutines();
                SetMove(0f);
                // Any other position acts only while Standby is set, which Hover, CloseAndAction,
                // RotateAndAction and OnHurt all set. The split favours the rush: 1–30 hovers,
                // 31–40 fires Attack, 41–100 fires Atk_Rush.
                int ranAction = GetRandomValue(1, 100);
                if (ranAction <= 30 && ranAction >= 1)
                {
                    StartCoroutine(Hover(5f, 8f));
                }
                else if (ranAction <= 40 && ranAction >= 31)
                {
                    StartCoroutine(CloseAndAction("Attack", 10f, 15f));
                    StartCoroutine(StaticFunction.DelayAction(GetRandomValue(3f, 5f), () =>
                    {
                        StopAllCoroutines();
                        ReStartMainThread(0.3f);
                    }));
                }
                else if (ranAction <= 100 && ranAction >= 41)
                {
                    StartCoroutine(CloseAndAction("Atk_Rush", 25f, 5f));
                    StartCoroutine(StaticFunction.DelayAction(GetRandomValue(3f, 5f), () =>
                    {
                        StopAllCoroutines();
                        ReStartMainThread(0.3f);
                    }));
                }
                yield break;
            }
            // Polls at the physics step rate until a band matches.
            yield return new WaitForSeconds(Time.fixedDeltaTime);
        }
    }

    /// <summary>
    /// The using block disposes the Attack component when it ends. The hitbox is disabled here
    /// because StopAllCoroutines would otherwise cut SetAttack short and leave the hitbox active.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("PlayerAttack"))
        {
            using (var attackComponent = other.GetComponent<Attack>())
            {
                anim.SetBool("Hover", false);
                //攻撃無効化
                attack.SetActive(false);
                //動作停止
                StopAllCoroutines();
                //回転
                myTransform.forward = GetDirection(myTransform.position, player.position);
                //パーティクル
                SetHurtParticle(3f);
                //ダメージ
                hp -= attackComponent.attackInfo.Damage();
                //色設定
                StartCoroutine(SetRender("_MainColor", orgColor, hurtColor, 0.05f));
                // At 0 hp or below, the body stops colliding with the player's controller, leaves
                // the manager, and Dead plays from its start. The player's attack target is
                // cleared when it is this enemy.
                if (hp <= 0)
                {
                    Physics.IgnoreCollision(controller, Player.Instance.GetPlayerController(), true);
                    if (manager != null)
                    {
                        //マネージャーから自身の削除
                        manager.RemoveElement(this);
                    }
                    isAlive = false;
                    anim.Play("Dead", 0, 0f);
                    anim.SetTrigger("Dead");
                    if (Player.Instance.GetPlayerAttackTarget() == myTransform)
                    {
                        Player.Instance.SetPlayerAttackTarget(null);
                    }
                }
                else if (!currentState.nameHash.Equals(deadState))
                {
                    // Only an enemy not already in the Dead state reacts: movement stops, a
                    // five-step knockback follows the hit's retreatDegree, and Hurt restarts from
                    // frame zero.
                    SetMove(0f);
                    StartCoroutine(SetRetreat(5, attackComponent.attackInfo.retreatDegree));
                    anim.Play("Hurt", 0, 0f);
                }
            }
        }
    }

    IEnumerator Hover(float min, float max)
    {
        anim.SetBool("Standby", true);
        // Hover acts only through the animator: fHover takes this random 0–1 value for direction,
        // while Rotate turns at 20 for min–max seconds.
        float dir = GetRandomValue(0, 1);
        float duration = GetRandomValue(min, max);
        anim.SetFloat("fHover", dir);
        anim.SetBool("Hover", true);
        // Started by name because StopCoroutine with a string only reaches coroutines started with
        // that string, as below and in ResetRotate.
        StartCoroutine("Rotate", 20f);
        //踊り時間
        yield return new WaitForSeconds(duration);
        StopCoroutine("Rotate");
        anim.SetBool("Hover", false);
        // Hover ends its turn by restarting the decision loop after 0.3 s, while the player lives.
        ReStartMainThread(0.3f);
    }

    /// <summary>
    /// Walks forward while turning at 15, checking each physics step. Once both the distance and
    /// angle targets are met, it stops turning, stands still and fires the trigger; for example,
    /// ("Attack", 10, 15) waits for 10 units and 15°.
    /// </summary>
    IEnumerator CloseAndAction(string action, float targetDistance, float targetAngle)
    {
        anim.SetBool("Standby", true);
        StartCoroutine("Rotate", 15f);
        SetMove(1f);
        while (true)
        {
            if (distance <= targetDistance && angle <= targetAngle)
            {
                StopCoroutine("Rotate");
                SetMove(0f);
                anim.SetTrigger(action);
                yield break;
            }
            yield return new WaitForSeconds(Time.fixedDeltaTime);
        }
    }

    IEnumerator RotateAndAction(string action)
    {
        anim.SetBool("Standby", true);
        StartCoroutine("Rotate", 20f);
        while (true)
        {
            // Turns in place at 20 until within 10° of the player, then fires the trigger. Like
            // CloseAndAction, it has no timeout of its own.
            if (angle <= 10f)
            {
                StopCoroutine("Rotate");
                anim.SetTrigger(action);
                yield break;
            }
            yield return new WaitForSeconds(Time.fixedDeltaTime);
        }
    }

    #region AnimationEvent
    void ReStartMainThread(float delay)
    {
        // The hurt tint is reset on both paths. The loop restarts only while the player is alive
        // and this enemy lives; otherwise every coroutine stops and Hover is cleared.
        render.material.SetColor("_MainColor", orgColor);
        if (!GameManager.Instance.isPlayerDead && isAlive)
        {
            StartCoroutine("MainThread", delay);
        }
        else
        {
            StopAllCoroutines();
            anim.SetBool("Hover", false);
        }
    }
    void ResetRotate()
    {
        // Reaches only a Rotate started by name, as Hover, CloseAndAction and RotateAndAction
        // start it.
        StopCoroutine("Rotate");
    }

    void SetAttackArea(float duration)
    {
        // Started by name so it can be stopped by that name, or by StopAllCoroutines in a hit,
        // which also disables the hitbox.
        StartCoroutine("SetAttack", duration);
    }

    IEnumerator SetAttack(float duration)
    {
        // The hitbox stays active for duration seconds.
        attack.SetActive(true);
        yield return new WaitForSeconds(duration);
        attack.SetActive(false);
    }

    void OnHurt()
    {
        // Setting Standby also enables MainThread's fallback band.
        anim.SetBool("Standby", true);
        if (isAlive)
        {
            // Under 13 units, it waits 0.7 s, turns to face the player and fires Dodge; farther
            // away, the decision loop resumes after the same 0.7 s.
            if (distance < 13f)
            {
                StartCoroutine(DelayRotateAndAction(0.7f, "Dodge"));
            }
            else
            {
                StartCoroutine("MainThread", 0.7f);
            }
        }
    }

    void OnDeadEnd()
    {
    }

    #region TestCodes
    /// <summary>
    /// Applies the same hit sequence as OnTriggerEnter, but takes the AttackInfo directly, with no
    /// collider, tag or Attack component.
    /// </summary>
    void TriggerEvent(AttackInfo info)
    {
        anim.SetBool("Hover", false);
        //攻撃無効化
        attack.SetActive(false);
        //動作停止
        StopAllCoroutines();
        //回転
        myTransform.forward = GetDirection(myTransform.position, player.position);
        //パーティクル
        SetHurtParticle(3f);
        //ダメージ
        hp -= info.Damage();
        //色設定
        StartCoroutine(SetRender("_MainColor", orgColor, hurtColor, 0.05f));
        if (hp <= 0)
        {
            Physics.IgnoreCollision(controller, Player.Instance.GetPlayerController(), true);
            if (manager != null)
            {
                //マネージャーから自身の削除
                manager.RemoveElement(this);
            }
            isAlive = false;
            anim.Play("Dead", 0, 0f);
            anim.SetTrigger("Dead");
            if (Player.Instance.GetPlayerAttackTarget() == myTransform)
            {
                Player.Instance.SetPlayerAttackTarget(null);
            }
        }
        else if (!currentState.nameHash.Equals(deadState))
        {
            SetMove(0f);
            StartCoroutine(SetRetreat(5, info.retreatDegree));
            anim.Play("Hurt", 0, 0f);
        }
    }

    /// <summary>
    /// Runs one step per physics step, each moving by GetNormalizedForward(degree) times
    /// fixedDeltaTime. With duration 5 and a 0.02 s step, that is five moves over about 0.1 s.
    /// Nothing moves if the controller is disabled.
    /// </summary>
    IEnumerator SetRetreat(int duration, float degree)
    {
        if (controller.enabled)
        {
            //移動
            for (int i = 0; i < duration; i++)
            {
                controller.Move(GetNormalizedForward(degree) * Time.fixedDeltaTime);
                yield return new WaitForSeconds(Time.fixedDeltaTime);
            }
        }
    }

    IEnumerator DelayRotateAndAction(float delay, string name)
    {
        // A hit during this wait cancels the pending dodge through StopAllCoroutines in the hit
        // handler.
        yield return new WaitForSeconds(delay);
        StartCoroutine("RotateAndAction", name);
    }
}
#endregion

#endregion
