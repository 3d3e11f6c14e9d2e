using UnityEngine;
using XInputDotNetPure;

/// <summary>
/// Runs the gamepad handlers through UpdateDel: the vibration, and after death the button back to
/// the menu.
/// </summary>
public class GameManager_Joystick : MonoBehaviour {
	
	public static GameManager_Joystick Instance;
	
	public delegate void VoidDelegate();
	public VoidDelegate UpdateDel;
	
	void Awake () {
		Instance = this;
	}
	
	void Start () {
		UpdateDel += Vibration;
	}
	
	void Update () {
		if(UpdateDel != null)
			UpdateDel();
	}
	
	void Vibration(){
		GamePad.SetVibration(PlayerIndex.One, Player.Instance.fVibration, Player.Instance.fVibration);
	}
	
	public void PlayerDeadDetectBtn(){
		if(Input.GetButtonDown("joystick button 0")){
			UpdateDel -= PlayerDeadDetectBtn;
			Player.Instance.StartCoroutine("DelayBackMenu");
		}
	}
}
