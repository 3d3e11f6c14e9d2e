// Stand-in for XInputDotNetPure (the gamepad): no device; it keeps the last vibration so the host
// can show it.
namespace XInputDotNetPure
{
	public enum PlayerIndex { One, Two, Three, Four }

	public static class GamePad
	{
		public static float leftMotor, rightMotor;

		public static void SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
		{
			GamePad.leftMotor = leftMotor;
			GamePad.rightMotor = rightMotor;
		}
	}
}
