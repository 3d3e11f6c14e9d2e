/*
 * These tests walk the player into the cutscene trigger and fire the clip's animation events
 * directly. They follow the black screen's alpha, the voice volume, the delegates that carry
 * control and the level change to Tutorial_2. They check which objects survive the level load.
 */
using UnityEngine;
using Xunit;

/// <summary>The cutscene trigger, the clip events and the object kept across levels.</summary>
public class CutsceneTests : SceneTest
{
	[Fact]
	public void WalkingIntoTheTriggerStopsControlAndMovesThePlayerBehindBlack()
	{
		// The voice plays first so its fade can be checked later. Axis -1 walks the player back
		// from z -96 into the trigger.
		Do("event Player PlaySFX voice", "put Player 0 0 -96", "axis Vertical -1", "wait 0.1");
		Assert.False(Get<Collider>("ClipTrigger").enabled);
		// Null update delegates and a Run value of 0 show that control has been taken from the
		// player and the joystick.
		Assert.Null(Manager.GlobalUpdate);
		Assert.Null(Manager.GlobalVoidFixedUpdate);
		Assert.Null(GameManager_Joystick.Instance.UpdateDel);
		Assert.Equal(0f, Player.GetPlayerAnimator().GetFloat("Run"));
		Assert.True(Manager.blackback.gameObject.activeSelf);
		Do("wait 0.1");
		Assert.False(Find("Altar") != null);
		Assert.False(CameraController.Instance.gameObject.activeSelf);
		Assert.True(Find("AnimatedAltar") != null);
		Assert.False(Manager.parentPlayerInfo.gameObject.activeSelf);
		Assert.Equal(Manager.playerStart.position, Player.transform.position);
		Do("wait 0.4");
		// 0.6 s after the trigger, the voice has faded to silence while the black screen starts to
		// lift.
		Assert.Equal(0f, Get<AudioSource>("Voice").volume);
		Assert.True(Manager.blackback.alpha < 1f);
		Do("wait 0.2");
		Assert.False(Manager.blackback.gameObject.activeSelf);

		// The trigger is disabled, so leaving it and walking back in does not bring the black
		// screen back.
		Do("put Player 0 0 -110", "put Player 0 0 -100", "wait 0.2");
		Assert.False(Manager.blackback.gameObject.activeSelf);
	}

	[Fact]
	public void ClipPlayEndFadesThenLoadsTutorial2KeepingOnlyTheKeptObject()
	{
		GameObject keeper = Find("Keeper");
		GameObject altar = Find("Altar");
		// The fade waits after ClipPlayEnd: at 0.9 s it is still hidden, at 1.5 s it is half done,
		// and by 2.1 s the level has changed.
		Do("event ClipEvent ClipPlayEnd", "wait 0.9");
		Assert.False(Manager.blackback.gameObject.activeSelf);
		Do("event Player PlaySFX voice", "wait 0.6");
		Assert.InRange(Manager.blackback.alpha, 0.4f, 0.6f);
		Assert.InRange(Get<AudioSource>("Voice").volume, 0.4f, 0.6f);
		Do("wait 0.6");
		Assert.Equal("Tutorial_2", Application.loadedLevelName);
		// Destroyed objects compare equal to null. Only Keeper survives the load.
		Assert.True(altar == null);
		Assert.True(keeper != null);
	}

	[Fact]
	public void ClipEventsShowObjectsSpawnParticlesAndTweenTheScreen()
	{
		ClipAnimationEvent clip = Get<ClipAnimationEvent>("ClipEvent");
		Do("event ClipEvent ActiveObject smoke");
		Assert.False(clip.dust.activeSelf || clip.thunder.activeSelf);
		Do("event ClipEvent ActiveObject dust", "event ClipEvent ActiveObject thunder", "event ClipEvent ActiveDark");
		Assert.True(clip.dust.activeSelf && clip.thunder.activeSelf && clip.darkMask.activeSelf);

		// A Lightning clone lives 5 s. At 4.9 s it is still there, and at 5.0 s it is gone.
		Do("event ClipEvent SetParticle Lightning", "wait 4.9");
		Assert.Equal(1, Count("Lightning(Clone)"));
		Do("wait 0.1");
		Assert.Equal(0, Count("Lightning(Clone)"));

		// TweenCorrect sets the alpha to 1 at once and tweens it back to 0 within about 0.12 s.
		Do("event ClipEvent TweenCorrect", "wait 0.02");
		Assert.Equal(1f, Manager.blackback.alpha);
		Do("wait 0.1");
		Near(0f, Manager.blackback.alpha, 0.001f);
	}
}
