using UnityEngine;

/// <summary>
/// A hit volume: what it does and who it comes from. Its users read it inside a using block;
/// it holds nothing to release.
/// </summary>
public class Attack : MonoBehaviour, System.IDisposable {
	
	public AttackInfo attackInfo;
	public Transform root; // The attacker
	public bool isHardHit;
	
	public void Dispose(){
	}
}
