using UnityEngine;

[System.Serializable]
public class AttackInfo {
	
	public int count; // Hits per attack
	[SerializeField]
	int minDamage;
	[SerializeField]
	int maxDamage;
	public float retreatDegree; // Push-back speed of the one hit
	public float shakeDegree; // Camera shake
	
	public AttackInfo(int count, int minDamage, int maxDamage, float retreatDegree, float shakeDegree){
		this.count = count;
		this.minDamage = minDamage;
		this.maxDamage = maxDamage;
		this.retreatDegree = retreatDegree;
		this.shakeDegree = shakeDegree;
	}
	
	// From minDamage to maxDamage, both included.
	public int Damage(){
		return Random.Range(minDamage, maxDamage + 1);
	}
}
