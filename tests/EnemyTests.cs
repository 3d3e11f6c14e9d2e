/*
 * These tests check every enemy listed by ExampleScene. They place the player relative to an
 * enemy's x, restart the enemy's decision loop with the event its clips send, and then read the
 * enemy's animator, hp, fields and spawned clones. Theories run each case against a freshly
 * started scene. Loops with retry limits cover decisions that depend on Random, which the base
 * class seeds.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The six enemies' decisions, attacks, hits and deaths.</summary>
public class EnemyTests : SceneTest
{
	public static readonly TheoryData<string> Enemies = new TheoryData<string>(ExampleScene.Enemies);

	static Enemy Enemy(string name) { return Get<Enemy>(name); }
	static float X(string name) { return Find(name).transform.position.x; }
	/// <summary>
	/// The Invariant formatting keeps a dot as the decimal point whatever the culture, so the put
	/// command always gets the same text. The player lands dx from the enemy's x, at depth dz.
	/// </summary>
	static string Put(string name, float dx, float dz) { return FormattableString.Invariant($"put Player {X(name) + dx} 0 {dz}"); }

	/// <summary>The event that starts each enemy's decisions, as its clips send it.</summary>
	static string Restart(string name)
	{
		// For example, Zomkey gives "event Zomkey ReStartMainThread 0", and Skull gives "event
		// Skull StartMainDetect 0".
		return "event " + name + (name.Contains("Spider") || name == "Zomkey" ? " ReStartMainThread 0" : " StartMainDetect 0");
	}

	[Theory]
	[MemberData(nameof(Enemies))]
	public void TheDecisionLoopTurnsToThePlayerAndActsOnlyWhileBothLive(string name)
	{
		Do(Put(name, -8, -8), "wait 0.1", Restart(name), "wait 1");
		Assert.True(Get<Animator>(name).GetBool("Standby"));
		// After a second of deciding, the enemy faces within 15° of the player, who stands 8 left
		// and 8 behind.
		Assert.InRange(Field<float>(Enemy(name), "angle"), 0f, 15f);

		// The restart gives the second half an unturned enemy. With isAlive false it never turns,
		// so the angle stays near 45°, as expected for an offset with equal x and z parts.
		Host.Start();
		Enemy(name).isAlive = false;
		Do(Put(name, -8, -8), Restart(name), "wait 1");
		Assert.False(Get<Animator>(name).GetBool("Standby"));
		Assert.InRange(Field<float>(Enemy(name), "angle"), 44f, 46f);
	}

	[Theory]
	[InlineData("Spider", "SetAttackArea 0.5")]
	[InlineData("BigSpider", "SetAttackArea 0.5")]
	[InlineData("DustDevil", "Attack 0.5")]
	[InlineData("DustDevil", "SetAttackArea Whirlwind")]
	[InlineData("ForestSkull", "SetAttackArea")]
	[InlineData("Skull", "SetAttackArea")]
	[InlineData("Zomkey", "SetAttackArea 0.5")]
	public void TheArmedAttackReachesThePlayer(string name, string arm)
	{
		Do(Put(name, -6, 0), "event " + name + " " + arm, "wait 0.04");
		// The player starts at 100 hp, so a range of 80 to 90 means the armed attack took 10 to
		// 20.
		Assert.InRange(Player.hp, 80, 90);
	}

	[Fact]
	public void TheWhirlwindLandsBelowTheHandForTwoSeconds()
	{
		Do("event DustDevil SetAttackArea Whirlwind");
		// The clone sits on the ground at y 0, not at the height of the hand that spawns it.
		Assert.Equal(0f, Clone("Whirlwind").transform.position.y);
		Do("wait 2");
		Assert.Equal(0, Count("Whirlwind(Clone)"));
	}

	[Theory]
	[MemberData(nameof(Enemies))]
	public void AHitHurtsTintsAndPushesBackAndTheLastOneKills(string name)
	{
		Enemy enemy = Enemy(name);
		// Q twice selects earth. From z -12, Earth_Attack_L 12 puts its volume 12 ahead of the
		// player, on the enemy.
		Do("press Q", "press Q", Put(name, 0, -12), "event Player Earth_Attack_L 12", "wait 0.02");
		Assert.InRange(enemy.hp, 60, 80);
		// A hit tints the material red, and 0.1 s later the material is white again.
		Assert.Equal(new Color(1f, 0.3f, 0.3f, 1f), enemy.render.material.GetColor("_MainColor"));
		Assert.Equal(1, Count("HurtParticle(Clone)"));
		Do("wait 0.1");
		Assert.Equal("Hurt", State(name));
		Assert.Equal(Color.white, enemy.render.material.GetColor("_MainColor"));
		Near(5f, enemy.transform.position.z);

		// At 10 hp, a single Fire_L hit is enough to kill.
		enemy.hp = 10;
		Do("event Player PhysicAttack Fire_L", "wait 0.04");
		Assert.Equal("Dead", State(name));
		Assert.False(enemy.isAlive);
		Assert.DoesNotContain(enemy, enemy.manager.elements);
		Assert.Null(Player.GetPlayerAttackTarget());
		// The dead enemy no longer blocks the way, so walking forward for 2.5 s carries the player
		// past z 12.
		Do("axis Vertical 1", "wait 2.5");
		Assert.True(Player.transform.position.z > 12f);
	}

	[Theory]
	[InlineData("ForestSkull")]
	[InlineData("Skull")]
	public void SkullsStayFrozenInAppearUntilThePlayerIsNear(string name)
	{
		// At 20 units the skull stays frozen in Appear with animator speed 0. At 14 units it
		// wakes.
		Do(Put(name, 20, 0), "wait 1");
		Assert.False(Enemy(name).isAlive);
		Assert.Equal("Appear", State(name));
		Assert.Equal(0f, Get<Animator>(name).speed);
		Do(Put(name, 14, 0), "wait 0.04");
		Assert.True(Enemy(name).isAlive);
		Assert.Equal(1f, Get<Animator>(name).speed);
	}

	[Fact]
	public void TheForestSkullSoundsOnInit()
	{
		Do("event ForestSkull Init");
		Assert.True(Get<AudioSource>("ForestSkull").isPlaying);
		Assert.All(Get<EnemyForestSkull>("ForestSkull").bodyParticles, p => Assert.True(p.activeSelf));
	}

	[Fact]
	public void TheZomkeyHoversFiveToEightSeconds()
	{
		Animator anim = Get<Animator>("Zomkey");
		Do(Put("Zomkey", -6, 0));
		// Hovering is a random choice, so the loop retries up to 20 decisions until Hover is set.
		for (int i = 0; i < 20 && !anim.GetBool("Hover"); i++)
			Do("event Zomkey ReStartMainThread 0", "wait 0.04");
		Assert.True(anim.GetBool("Hover"));
		Assert.Contains(anim.GetFloat("fHover"), new[] { 0f, 1f });
		float start = Time.time;
		while (anim.GetBool("Hover") && Time.time < start + 9) Do("wait 0.02");
		Assert.InRange(Time.time - start, 5f, 8.05f);
	}

	[Fact]
	public void TheZomkeyRushesFromMidRange()
	{
		bool rushed = false;
		// Each of up to 20 tries restarts the decision from 30 units away and watches 40 frames of
		// 0.02 s, 0.8 s in all, for Atk_Rush.
		for (int i = 0; i < 20 && !rushed; i++)
		{
			Do(Put("Zomkey", -30, 0), "event Zomkey ReStartMainThread 0");
			for (int frame = 0; frame < 40 && !rushed; frame++)
			{
				Do("wait 0.02");
				rushed = State("Zomkey") == "Atk_Rush";
			}
		}
		Assert.True(rushed);
		Assert.InRange(Field<float>(Enemy("Zomkey"), "distance"), 10f, 25f);
	}

	[Fact]
	public void TheDustDevilRoarsAndWarnsOfOtherSounds()
	{
		// Console.Error is redirected to capture the warning and restored before the assertions.
		TextWriter error = Console.Error;
		StringWriter log = new StringWriter();
		Console.SetError(log);
		Do("event DustDevil PlaySFX roar", "event DustDevil PlaySFX hiss");
		Console.SetError(error);
		Assert.True(Get<AudioSource>("Roar").isPlaying);
		Assert.Contains("Warning: The sound 'hiss'", log.ToString());
	}
}
