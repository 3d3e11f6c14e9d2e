/*
 * Breaks a prop when a player or enemy attack collider touches it, or when TriggerEvent is called.
 * Breaking turns off its collider and gravity and turns it to face the player's forward direction,
 * then 90 degrees more. It plays Break from the start, shows a particle for two seconds and
 * destroys itself after five.
 */
using UnityEngine;

public class DestroyObj : MonoBehaviour {

		public GameObject particle;
		/// <summary>
		/// This flag guards both entry points, so the break runs only once.
		/// </summary>
		bool isBroken = false;
		void OnTriggerEnter (Collider other)
		{
				if (other.CompareTag ("PlayerAttack") || other.CompareTag ("EnemyAttack")) {
						if (!isBroken) {
								isBroken = true;
								collider.enabled = false;
								rigidbody.useGravity = false;
								transform.forward = Player.Instance.GetPlayerTransform ().forward;
								transform.rotation *= Quaternion.Euler (0, -90, 0);
								GetComponent<Animator> ().Play ("Break", 0, 0f);
								Destroy (gameObject, 5f);
								GameObject par = Instantiate (particle, transform.position, Player.Instance.GetPlayerTransform ().rotation) as GameObject;
								Destroy (par, 2f);
						}
				}
		}

		void TriggerEvent ()
		{
		if (!isBroken) {
			isBroken = true;
			collider.enabled = false;
			rigidbody.useGravity = false;
			transform.forward = Player.Instance.GetPlayerTransform ().forward;
			transform.rotation *= Quaternion.Euler (0, -90, 0);
			GetComponent<Animator> ().Play ("Break", 0, 0f);
			Destroy (gameObject, 5f);
			GameObject par = Instantiate (particle, transform.position, Player.Instance.GetPlayerTransform ().rotation) as GameObject;
			Destroy (par, 2f);
		}
		}
}
