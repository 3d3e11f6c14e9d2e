using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The enemies of one area.
/// </summary>
public class EnemyManager : MonoBehaviour {
	
	public List<Enemy> elements = new List<Enemy>();
	
	public void RemoveElement(Enemy enemy){
		elements.Remove(enemy);
	}
}
