/*
 * These tests check damage and hit pauses, dodge immunity, death with the return to MainMenu,
 * regeneration, the saved record carried into Tutorial_2, falling, sound events and the wake-up.
 * They read hp, animator states, UI fill and alpha values, GamePad motor values and the update
 * delegates. Console.Error is captured where an error or warning message is expected.
 */
using System;
using System.IO;
using UnityEngine;
using XInputDotNetPure;
using Xunit;

/// <summary>Hits, death and the way back to the menu, regeneration, the record, falling,
/// sounds and the wake-up.</summary>
public class PlayerTests : SceneTest
{
	// The big spider's hit volume is a hard hit; the spider's is not.
	const string NextToBigSpider = "put Player 294 0 0";
	const string NextToSpider = "put Player 194 0 0";

	[Fact]
	public void AHitCostsDamageTurnsAndShakesThenPausesHits()
	{
		// A soft hit costs 10 to 20 hp, turns the player toward the spider on +x and runs the left
		// motor at 1.
		Do(NextToSpider, "event Spider SetAttackArea 1", "wait 0.04");
		int hp = Player.hp;
		Assert.InRange(hp, 80, 90);
		Assert.Equal("Hurt", State("Player"));
		Near(1f, Player.transform.forward.x);
		Assert.Equal(1f, GamePad.leftMotor);
		// The blood bar maps hp onto 0.26 to 1. For example, 85 hp gives 0.26 + 0.629 = 0.889.
		Near(0.26f + 0.74f * hp / 100f, Manager.playerBlood.fillAmount, 0.001f);
		// A move of 0.1 within the pause does not lead to a second hit, and the rumble is off by
		// 0.3 s.
		Do("put Player 194 0 0.1", "wait 0.3");
		Assert.Equal(hp, Player.hp);
		Assert.Equal(0f, GamePad.leftMotor);

		Player.hp = 40;
		// The 1 s wait ends the hit pause. The big spider's hard hit gives Hurt_Strike.
		Do("wait 1", NextToBigSpider, "event BigSpider SetAttackArea 0.1", "wait 0.04");
		Assert.Equal("Hurt_Strike", State("Player"));
		// The warning alpha is 1 - hp/50. For example, 30 hp gives 0.4.
		Near(1f - Player.hp / 50f, Manager.playerHpWarning.alpha, 0.001f);
		Do("wait 0.5");
		Assert.Equal(1f, GamePad.leftMotor);
	}

	[Fact]
	public void DodgeTakesNoHitForHalfASecondAndNoHurtAfter()
	{
		Do("press Dodge", NextToSpider, "event Spider SetAttackArea 0.1", "wait 0.1");
		// 0.1 s into the dodge no damage is taken. At 0.52 s the hit lands, but the state stays
		// Dodge.
		Assert.Equal(100, Player.hp);
		Do("wait 0.42", "event Spider SetAttackArea 0.1", "wait 0.02");
		Assert.True(Player.hp < 100);
		Assert.Equal("Dodge", State("Player"));
	}

	[Fact]
	public void DeathStopsThePlayerAndTheButtonLeadsBackToTheMenu()
	{
		Player.hp = 5;
		Do(NextToSpider, "event Spider SetAttackArea 0.1", "wait 0.04");
		// 5 hp minus the hit stops at 0, not below.
		Assert.Equal(0, Player.hp);
		Assert.Equal("Die", State("Player"));
		Assert.True(Manager.isPlayerDead);
		float time = Manager.playTime;
		// While the player is dead, movement, E and an enemy restart change nothing, and playTime
		// stays frozen.
		Do("axis Vertical 1", "wait 1.1", "press E", "event Spider ReStartMainThread 0", "wait 0.2");
		Assert.Equal(new Vector3(194, 0, 0), Player.transform.position);
		Assert.Equal(0f, GamePad.leftMotor);
		Assert.Equal(time, Manager.playTime);
		Assert.Equal(0, Player.hp);
		Assert.False(Get<Animator>("Spider").GetBool("Standby"));

		// Once OnDeadEnd has run, the die panel appears within 1.5 s and the cursor is unlocked.
		Do("press mouse0", "event Player OnDeadEnd", "wait 1.5");
		Assert.True(Manager.parentPlayerDie.activeSelf);
		Assert.False(Screen.lockCursor);
		// A single joystick handler remains, the one that reads the menu button.
		Assert.Single(GameManager_Joystick.Instance.UpdateDel.GetInvocationList());
		GameObject keeper = Find("Keeper");
		// By 5.5 s the fade to black has begun. By 6.1 s MainMenu has loaded with the same Keeper
		// object and no Player.
		Do("press joystick button 0", "wait 5.5");
		Assert.True(Manager.blackback.alpha > 0);
		Do("wait 0.6");
		Assert.Equal("MainMenu", Application.loadedLevelName);
		Assert.Same(keeper, Find("Keeper"));
		Assert.Null(UnityEngine.Object.FindObjectOfType(typeof(Player)));
	}

	[Fact]
	public void HpRisesTwoASecondUpToMax()
	{
		Player.hp = 50;
		Do("wait 3");
		// Regeneration adds 2 hp a second, so 3 s take 50 to 56, and it stops at 100.
		Assert.Equal(56, Player.hp);
		Near(0.26f + 0.74f * 0.56f, Manager.playerBlood.fillAmount, 0.001f);
		Player.hp = 99;
		Do("wait 2");
		Assert.Equal(100, Player.hp);
	}

	[Fact]
	public void TheNextLevelStartsFromTheSavedRecord()
	{
		Player.hp = 40;
		// Q selects style 2 before the save, and 2.1 s after ClipPlayEnd, Tutorial_2 has loaded.
		Do("press Q", "event Player SavePlayerInfo", "event ClipEvent ClipPlayEnd", "wait 2.1");
		Assert.Equal("Tutorial_2", Application.loadedLevelName);
		Do("wait 0.04");
		Assert.Equal(40 + 2, Player.hp); // the record, then the first regeneration step
		Assert.Equal(2, Player.AttackType());
		Assert.Equal("Maggie_Skill_2", Manager.attackTypeSprite.spriteName);
		// After a fresh start the player is back at 100 hp with style 0, not at the saved values.
		Host.Start();
		Assert.Equal(100, Player.hp);
		Assert.Equal(0, Player.AttackType());
	}

	[Fact]
	public void FallingHoldsFallUntilNearTheGround()
	{
		Do("put Player 0 8 0", "event Player OnFalling", "wait 0.1");
		// Fall is not set for OnFalling at y 8, but it is at y 20, and it clears once the player
		// is down to y 4.
		Assert.False(Player.GetPlayerAnimator().GetBool("Fall"));
		Do("put Player 0 20 0", "event Player OnFalling", "wait 0.5");
		Assert.True(Player.GetPlayerAnimator().GetBool("Fall"));
		Do("put Player 0 4 0", "wait 0.04");
		Assert.False(Player.GetPlayerAnimator().GetBool("Fall"));
	}

	[Fact]
	public void SoundEventsPlayTheirSourceAndAnUnknownOneIsAnError()
	{
		// The quotes pass "step right" as one argument. It plays StepRight with a clip from
		// soundStep_Right.
		Do("event Player PlaySFX \"step right\"", "event Player PlaySFX wind_2");
		Assert.True(Get<AudioSource>("StepRight").isPlaying);
		Assert.Contains(Get<AudioSource>("StepRight").clip, Player.soundStep_Right.clips);
		Assert.True(Get<AudioSource>("Wind2").isPlaying);
		TextWriter error = Console.Error;
		StringWriter log = new StringWriter();
		Console.SetError(log);
		// An unknown name writes "'roar' is unknown" to Console.Error, which is captured here.
		Do("event Player PlaySFX roar");
		Console.SetError(error);
		Assert.Contains("'roar' is unknown", log.ToString());
	}

	[Fact]
	public void WakeUpTakesControlAwayAndGivesItBackOnce()
	{
		// During the wake-up, movement and Jump are ignored: the player stays at the origin in
		// Idle.
		Do("event Player OnWakeUpStart", "axis Vertical 1", "press Jump", "wait 0.5");
		Assert.Equal(Vector3.zero, Player.transform.position);
		Assert.Equal("Idle", State("Player"));
		Do("event Player OnWakeUpEnd", "event Player OnWakeUpEnd");
		// Calling OnWakeUpEnd twice still leaves two GlobalUpdate handlers and one fixed update
		// handler, so control is given back only once.
		Assert.Equal(2, Manager.GlobalUpdate.GetInvocationList().Length);
		Assert.Single(Manager.GlobalVoidFixedUpdate.GetInvocationList());
		Do("axis Vertical 0", "press Q");
		Assert.Equal(2, Player.AttackType());
	}
}
