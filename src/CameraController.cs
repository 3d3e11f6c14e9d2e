using UnityEngine;
using System.Collections;

/// <summary>
/// Follows the player from behind and turns with "Mouse X"; directionReceiver carries the camera's
/// yaw, so the player's input is turned into camera space.
/// </summary>
public class CameraController : MonoBehaviour {
	
	public static CameraController Instance;
	public static Transform directionReceiver;
	
	public float distance = 30f;
	public float height = 15f;
	public float turnSpeed = 90f; // Degrees a second at full "Mouse X"
	
	float yaw;
	Vector3 shake = Vector3.zero;
	
	void Awake () {
		Instance = this;
		directionReceiver = new GameObject("Direction Receiver").transform;
	}
	
	void LateUpdate () {
		yaw += Input.GetAxis("Mouse X") * turnSpeed * Time.deltaTime;
		directionReceiver.rotation = Quaternion.Euler(0, yaw, 0);
		
		Vector3 target = Player.Instance.GetPlayerTransform().position;
		transform.position = target - directionReceiver.forward * distance + new Vector3(0, height, 0);
		transform.LookAt(target);
		transform.position += shake;
	}
	
	public void SetActive(bool active){
		gameObject.SetActive(active);
	}
	
	IEnumerator ShockCamera(float degree){
		for(int i = 0; i < 5; i++){
			shake = new Vector3(Random.Range(-degree, degree), Random.Range(-degree, degree), 0);
			yield return null;
		}
		shake = Vector3.zero;
	}
}
