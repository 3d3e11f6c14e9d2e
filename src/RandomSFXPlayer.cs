using UnityEngine;

public class RandomSFXPlayer : MonoBehaviour {
	
	public AudioClip[] clips;
	
	public void Play(){
		audio.clip = clips[Random.Range(0, clips.Length)];
		audio.Play();
	}
}
