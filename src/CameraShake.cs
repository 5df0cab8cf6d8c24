using UnityEngine;

/// <summary>
/// Shakes the camera for shake seconds around the position it had when enabled, then rests it there.
/// </summary>
public class CameraShake : MonoBehaviour {
	public float shake;
	public float shakeAmount = 0.1f;

	private Vector3 restPosition;

	private void OnEnable() {
		restPosition = transform.position;
	}

	private void Update() {
		if(shake > 0f) {
			transform.position = restPosition + new Vector3(Random.value - 0.5f, Random.value - 0.5f, 0f) * shakeAmount;
			shake -= Time.deltaTime;
		}
		else {
			shake = 0f;
			transform.position = restPosition;
		}
	}
}
