using UnityEngine;

public class SFXPlayer : MonoBehaviour {
	
	public void Play(){
		audio.Play();
	}
}
