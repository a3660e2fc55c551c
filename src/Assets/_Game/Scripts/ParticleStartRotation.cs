/*
 * Sets the particle system's start rotation to follow the object's horizontal movement direction,
 * plus angle and a random spread of up to half of randomAngle either way, in both edit and play
 * mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ParticleStartRotation : MonoBehaviour
{
	[SerializeField]
	private float angle = 90;

	[SerializeField]
	private float randomAngle=10;

	private ParticleSystem particle;

	private Vector3 lastPosition;

	void Start() {

		particle = GetComponent<ParticleSystem>();

		lastPosition = transform.position;

	}

	void Update() {
		Vector3 direction = transform.position - lastPosition;

		// Steps under 0.1 units (0.01 squared) keep the old rotation and lastPosition, so slow
		// motion builds up until it passes the threshold.
		if(direction.sqrMagnitude < 0.01f) {
			return;
		}
		
		var main = particle.main;
		
		main.startRotation = (Quaternion.LookRotation(direction).eulerAngles.y + angle + (Random.value - .5f)*randomAngle) * Mathf.Deg2Rad;

		lastPosition = transform.position;

	}


}
