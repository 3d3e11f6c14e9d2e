/*
 * These tests drive the scene with SceneTest's Do commands, which are key presses, axis values,
 * animation events, teleports and waits. They then read animator states, hp values and spawned
 * clones to check the fire, earth and wind attacks, the three ultimates and the crates. The base
 * constructor seeds Random and calls Host.Start before each test, so every test begins from the
 * same scene. Timings such as "wait 0.04" give the scene a few frames to act on an input or event
 * before the assertion reads the result.
 */
using UnityEngine;
using Xunit;

/// <summary>Fire, earth and wind attacks, the ultimates and the breakable boxes.</summary>
public class CombatTests : SceneTest
{
	[Fact]
	public void FireComboStepsInsideTheWindowAndRightAttackWaitsForItsEnd()
	{
		// The first left click, with the init event, starts Fire_L. A right click 0.1 s later
		// still leaves the state at Fire_L, because the right attack waits for the combo to end.
		Do("press mouse0", "event Player AnimationInit", "wait 0.1", "press mouse1", "wait 0.04");
		Assert.Equal("Fire_L", State("Player"));
		string[] combo = { "Fire_2L", "Fire_3L", "Fire_4L", "Fire_5L", "Fire_6L" };
		// Each further left click, given 0.04 s, advances exactly one combo step.
		foreach (string step in combo)
		{
			Do("press mouse0", "wait 0.04");
			Assert.Equal(step, State("Player"));
		}
		// After a second's pause the combo has ended, so the right click is now taken.
		Do("wait 1", "press mouse1", "wait 0.04");
		Assert.Equal("Fire_R", State("Player"));
	}

	[Fact]
	public void PhysicAttackHitsTheEnemyAheadCountTimesAndShakesTheCamera()
	{
		EnemySpider spider = Get<EnemySpider>("Spider");
		Do("put Player 200 0 -12", "event Player PhysicAttack Fire_5L");
		// Fire_5L hits more than once: the first hit leaves 50 to 70 hp, and the remaining hits
		// within 0.3 s bring it to 10 or below.
		Assert.InRange(spider.hp, 50, 70);
		Assert.Same(spider.transform, Player.GetPlayerAttackTarget());
		Assert.NotEqual(Vector3.zero, Field<Vector3>(CameraController.Instance, "shake"));
		Do("wait 0.3");
		Assert.InRange(spider.hp, -50, 10);
		Assert.Equal(spider.hp <= 0 ? "Dead" : "Hurt", State("Spider"));
	}

	[Fact]
	public void PhysicAttackBreaksABoxInTheCastAndMissesWhatIsOutOfReach()
	{
		// From z -40 the spider lies outside the cast, so its hp must stay untouched at 100.
		Do("put Player 200 0 -40", "event Player PhysicAttack Fire_R", "wait 0.2");
		Assert.Equal(100, Get<EnemySpider>("Spider").hp);
		Do("put Player -100 0 0", "event Player PhysicAttack Fire_L");
		Assert.Equal("Break", State("Crate1"));
	}

	[Fact]
	public void FireParticleSpawnsAtItsPlaceForTwoSeconds()
	{
		Do("event Player SetFireParticle Fire_L");
		// The clone's name is the argument plus "Par", and it appears at fireParticleTrans.
		Assert.Equal(Player.fireParticleTrans.position, Clone("Fire_LPar").transform.position);
		Do("wait 2");
		Assert.Equal(0, Count("Fire_LPar(Clone)"));
	}

	[Fact]
	public void EarthCombosAndHitVolumesOnTheGroundAhead()
	{
		Do("press Q", "press Q", "press mouse0", "wait 0.04", "press mouse0", "wait 0.04", "press mouse0", "wait 0.04");
		Assert.Equal("Earth_3L", State("Player"));
		Do("wait 1", "press mouse1", "wait 0.04", "press mouse1", "wait 0.04", "press mouse1", "wait 0.04", "press mouse1", "wait 0.04");
		Assert.Equal("Earth_4R", State("Player"));

		// At z -12, an argument of 12 puts the volume at z 0, 12 units ahead of the player.
		Do("put Player 200 0 -12", "event Player Earth_Attack_L 12");
		GameObject volume = Clone("EarthBug_L");
		Assert.Equal(new Vector3(200, 0, 0), volume.transform.position);
		Assert.True(volume.CompareTag("PlayerAttack"));
		Do("wait 0.04");
		Assert.InRange(Get<EnemySpider>("Spider").hp, 60, 80);
		Do("event Player Earth_Attack_RRR 2", "event Player Earth_Attack_RRRR 2");
		// The expected z values of 6 and 10 lie 18 and 22 units ahead of the player, who is at z
		// -12.
		Near(6f, Clone("EarthBug_RRR").transform.position.z);
		Near(10f, Clone("EarthBug_RRRR").transform.position.z);
		Do("put Player -100 0 0", "event Player Earth_Attack_L 20", "wait 0.04");
		Assert.Equal("Break", State("Crate1"));
	}

	[Fact]
	public void WindCombosBugAndParticles()
	{
		Do("press Q", "press mouse1", "wait 0.04", "press mouse1", "wait 0.04", "press mouse1", "wait 0.04",
			"press mouse0", "wait 0.04", "press mouse0", "wait 0.04");
		Assert.Equal("Wind_RRRLL", State("Player"));
		Do("wait 1", "press mouse1", "wait 0.04", "press mouse1", "wait 0.04", "press mouse0", "wait 0.04");
		Assert.Equal("Wind_RRL", State("Player"));

		Do("event Player ActiveWindBug Wind_R", "wait 0.04");
		Assert.Equal("Wind_R", State("WindBug"));
		Do("put Player 400 0 -12", "event Player SetAtk_WindMutiParticle WindAttack");
		// The multi version spawns three clones. The last one is turned about 15° in y.
		Assert.Equal(3, Count("WindAttack(Clone)"));
		Near(15f, Clone("WindAttack").transform.rotation.eulerAngles.y, 0.5f);
		Do("wait 0.04");
		Assert.True(Get<EnemyDustDevil>("DustDevil").hp < 100);
		// After 5 s the earlier three clones are gone, so the single version leaves exactly one.
		Do("wait 5", "event Player SetAtk_WindParticle WindAttack");
		Assert.Equal(1, Count("WindAttack(Clone)"));
	}

	[Fact]
	public void FireUltimateHalvesHpThenSpeedsUpForFifteenSeconds()
	{
		// 99 makes the halving visible: 99 - 99/2 = 99 - 49 = 50 in integer arithmetic.
		Player.hp = 99;
		Do("press E", "wait 0.04");
		Assert.Equal("Fire_Ult", State("Player"));
		Assert.Equal(50, Player.hp);
		Do("press E", "wait 1.6");
		Assert.Equal(1.5f, Field<float>(Player, "speedUp"));
		Assert.True(Manager.ultTime.gameObject.activeSelf);
		// 9.1 s into the boost, the timer fill has dropped below 0.9.
		Do("wait 7.5");
		Assert.True(Manager.ultTime.fillAmount < 0.9f);
		// E during the boost is refused and the state stays Idle.
		Do("press E");
		Assert.Equal("Idle", State("Player"));
		// 15.5 s after the boost started, speedUp is back to 1 and the ultimate is available
		// again.
		Do("wait 8");
		Assert.Equal(1f, Field<float>(Player, "speedUp"));
		Assert.True(Field<bool>(Player, "ultAvailable"));
	}

	[Fact]
	public void EarthUltimateHasNoCooldownAndDodgeRefusesIt()
	{
		Do("press Q", "press Q", "press E", "wait 1.1");
		int hp = Player.hp;
		Do("press E", "wait 0.04");
		Assert.Equal("Earth_Ult", State("Player"));
		// hp - hp/2 keeps the odd half, so 100 gives 50 and 99 gives 50.
		Assert.Equal(hp - hp / 2, Player.hp);
		// While dodging, E is refused: the state stays Dodge and hp does not change.
		Do("wait 1", "press Dodge");
		hp = Player.hp;
		Do("press E");
		Assert.Equal("Dodge", State("Player"));
		Assert.Equal(hp, Player.hp);
	}

	[Fact]
	public void WindUltimateLastsFifteenSecondsAndAStyleChangeCancelsIt()
	{
		Do("press Q", "press E");
		Assert.True(Player.windUlt.activeSelf);
		Assert.Equal(50, Player.hp);
		// At 14.9 s the wind ultimate is still on. By 15.1 s it is off.
		Do("wait 14.9", "press E");
		Assert.True(Player.windUlt.activeSelf);
		Do("wait 0.2");
		Assert.False(Player.windUlt.activeSelf);
		// A style change during the ultimate ends it, hides the timer and frees the ultimate at
		// once.
		Do("press E", "press Q");
		Assert.False(Player.windUlt.activeSelf);
		Assert.False(Manager.ultTime.gameObject.activeSelf);
		Assert.True(Field<bool>(Player, "ultAvailable"));
	}

	[Fact]
	public void ABoxBreaksOnceByAnyAttack()
	{
		GameObject crate = Find("Crate1");
		Do("event Crate1 TriggerEvent");
		Assert.Equal("Break", State("Crate1"));
		Assert.False(crate.GetComponent<Collider>().enabled);
		// eulerAngles reports angles in 0 to 360, so a y turn of -90 reads as 270.
		Near(-90f + 360f, crate.transform.rotation.eulerAngles.y, 0.5f);
		// A second trigger does not break the crate again. The break particle is gone after 2 s.
		Do("event Crate1 TriggerEvent", "wait 2");
		Assert.Equal(0, Count("BreakParticle(Clone)"));
		Do("wait 3");
		// Unity's overloaded == makes a destroyed object equal null, so this shows the crate was
		// destroyed about 5 s after it broke.
		Assert.True(crate == null);

		// An enemy's attack area breaks Crate2 too, which shows that any attack breaks a box.
		Do("put Spider -94 0 40", "event Spider SetAttackArea 0.1", "wait 0.04");
		Assert.Equal("Break", State("Crate2"));
	}
}
