/*
 * These tests check movement relative to the camera, jump and dodge rules, the Q style cycle,
 * turning the camera with Mouse X and the cursor lock. They feed axes and presses through Do and
 * measure positions over fixed waits.
 */
using UnityEngine;
using Xunit;

/// <summary>Moving, jumping, dodging, the style change, the camera and the cursor.</summary>
public class MovementTests : SceneTest
{
	[Fact]
	public void MoveRunsTowardTheCameraForwardAndStops()
	{
		Do("axis Vertical 1", "wait 1");
		Assert.Equal(1f, Player.GetPlayerAnimator().GetFloat("Run"));
		Assert.Equal(CameraController.directionReceiver.forward, Player.transform.forward);
		// One second at full Vertical reaches z ≈ 10, so a full run covers about 10 units a
		// second.
		Near(10f, Player.transform.position.z, 0.5f);
		// The short wait lets the stop settle, and after that the position must not change.
		Do("axis Vertical 0", "wait 0.1");
		float stop = Player.transform.position.z;
		Do("wait 1");
		Assert.Equal(0f, Player.GetPlayerAnimator().GetFloat("Run"));
		Assert.Equal(stop, Player.transform.position.z);
	}

	[Fact]
	public void JumpOnlyFromTheGroundAndMovesAtMoveSpeedInTheAir()
	{
		// At y 5 the player is off the ground, so Jump is refused and the state stays Idle.
		Do("put Player 0 5 0", "press Jump", "wait 0.1");
		Assert.Equal("Idle", State("Player"));
		Do("put Player 0 0 0", "press Jump", "axis Vertical 0.2", "wait 0.5");
		Assert.Equal("Jump", State("Player"));
		// z ≈ moveSpeed × 0.5 after 0.5 s means full move speed in the air, even though the axis
		// is only 0.2.
		Near(Player.moveSpeed * 0.5f, Player.transform.position.z, 0.5f);
	}

	[Fact]
	public void DodgeIsUnhitableForHalfASecondWithAOneSecondCooldown()
	{
		Do("press Dodge");
		Assert.Equal("Dodge", State("Player"));
		Assert.False(Field<bool>(Player, "hitable"));
		// The player cannot be hit until the dodge move starts. 0.5 s later hits land again.
		Do("event Player OnDodgeMoveStart", "wait 0.5");
		Assert.True(Field<bool>(Player, "hitable"));
		// Pressing Dodge 0.7 s after the first dodge is refused. At 1.1 s it is accepted. A full
		// dodge covers 30 units.
		Do("event Player OnDodgeMoveEnd", "wait 0.2", "press Dodge");
		Assert.Equal("Idle", State("Player"));
		Near(30f, Player.transform.position.z, 0.1f);
		Do("wait 0.4", "press Dodge");
		Assert.Equal("Dodge", State("Player"));
	}

	[Fact]
	public void DodgeStopsShortOfAnObstacle()
	{
		Do("put Player -100 0 0", "press Dodge", "event Player OnDodgeMoveStart", "wait 0.6", "event Player OnDodgeMoveEnd");
		// An obstacle near x -100 stops the dodge at z 12 instead of 30.
		Near(12f, Player.transform.position.z, 0.1f);
	}

	[Fact]
	public void QStepsFireWindEarthWithTheirSpriteAndStandby()
	{
		Assert.Equal("Maggie_Skill_1", Manager.attackTypeSprite.spriteName);
		string[] sprites = { "Maggie_Skill_2", "Maggie_Skill_3", "Maggie_Skill_1" };
		// Each press of Q steps the style 2, 1, 0. The fStandby values 1, 0.5 and 0 match these
		// steps, and the fire bugs show only for style 0.
		int[] styles = { 2, 1, 0 };
		float[] standby = { 1f, 0.5f, 0f };
		for (int i = 0; i < 3; i++)
		{
			Do("press Q");
			Assert.Equal(styles[i], Player.AttackType());
			Assert.Equal(sprites[i], Manager.attackTypeSprite.spriteName);
			Assert.Equal(standby[i], Player.GetPlayerAnimator().GetFloat("fStandby"));
			Assert.Equal(styles[i] == 0, Player.fireBug_L.activeSelf && Player.fireBug_R.activeSelf);
		}
		Do("event Player UpdateAttackType 7");
		// Out-of-range values show up here: 7 gives style 2.
		Assert.Equal(2, Player.AttackType());
	}

	[Fact]
	public void MouseXTurnsTheCameraAndTheMoveDirection()
	{
		// One second of Mouse X at 1 turns the camera about 90°, and forward movement then goes
		// along +x.
		Do("axis Mouse X 1", "wait 1", "axis Mouse X 0", "axis Vertical 1", "wait 1");
		Near(90f, CameraController.directionReceiver.rotation.eulerAngles.y, 2f);
		Assert.True(Player.transform.position.x > 9f);
		Near(0f, Player.transform.position.z, 0.5f);
		// The camera sits 30 units behind the move direction and 15 units above the player.
		Vector3 behind = Player.transform.position - CameraController.directionReceiver.forward * 30 + new Vector3(0, 15, 0);
		Assert.True(Vector3.Distance(behind, CameraController.Instance.transform.position) < 0.5f);
	}

	[Fact]
	public void EscapeUnlocksTheCursorAndAClickLocksIt()
	{
		Do("press mouse0");
		Assert.True(Screen.lockCursor);
		Do("press Escape");
		Assert.False(Screen.lockCursor);
	}
}
