using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class StaticFunction {
	
	public delegate void Action();
	
	public static IEnumerator DelayAction(float delay, Action action){
		yield return new WaitForSeconds(delay);
		action();
	}
	
	/// <summary>
	/// Fades every playing sound to silence over duration.
	/// </summary>
	public static void CrossOutSound(float duration){
		GameManager.Instance.StartCoroutine(FadeOut(duration));
	}
	
	static IEnumerator FadeOut(float duration){
		Object[] found = Object.FindObjectsOfType(typeof(AudioSource));
		List<AudioSource> sources = new List<AudioSource>();
		List<float> volumes = new List<float>();
		foreach(AudioSource source in found){
			if(source.isPlaying){
				sources.Add(source);
				volumes.Add(source.volume);
			}
		}
		for(float time = 0; time < duration; time += Time.deltaTime){
			for(int i = 0; i < sources.Count; i++)
				sources[i].volume = volumes[i] * (1 - time / duration);
			yield return null;
		}
		foreach(AudioSource source in sources)
			source.volume = 0;
	}
}
