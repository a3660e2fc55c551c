/*
 * Makes this object hover with Perlin-noise wobble around a center point. On each enable, that
 * center glides from the enabled position plus startOffset back to the enabled position along
 * moveCurve over startMoveTime seconds. OnEnable captures the position and a random seed and
 * starts the glide; LateUpdate adds the wobble on top of the current center every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HealerMove : MonoBehaviour
{
    [SerializeField] private Vector3 startOffset;
    [SerializeField] private float intensity = 0.25f;
    [SerializeField] private float speed = 0.7f;
    [SerializeField] private float startMoveTime = 1.2f;
    [SerializeField] private AnimationCurve moveCurve;
    private Vector3 center;
    private Vector3 origin;
    private float seed = 0f;

    void Start()
    {
        
    }
    private void OnEnable() {
        origin = transform.position;
        center = origin + startOffset;
        seed = Random.value;
        StartCoroutine (StartMove ());
    }
    private void OnDisable() {
        StopAllCoroutines ();
    }
    void LateUpdate()
    {
        // Each axis reads the noise at a different x offset from the seed, so the axes move
        // independently. Subtracting 0.5 centers each axis near zero, so an intensity of 0.25
        // gives roughly ±0.125.
        float rand_x = Mathf.PerlinNoise (seed + 0f, Time.time * speed) - 0.5f;
		float rand_y = Mathf.PerlinNoise (seed + 0.5f, Time.time * speed) - 0.5f;
		float rand_z = Mathf.PerlinNoise (seed + 1.0f, Time.time * speed) - 0.5f;

		Vector3 rand = new Vector3 (
			rand_x,
			rand_y,
			rand_z
		);

        transform.position = center + rand * intensity;
    }

    private IEnumerator StartMove()
    {
        float t = 0f;
        while(t < 1f)
        {
            center = Vector3.Lerp (origin + startOffset, origin, moveCurve.Evaluate(t));
            t += Time.deltaTime/startMoveTime;
            yield return null;
        }
        center = origin;
    }
    private void OnDrawGizmos()
    {
        Color c = Color.green;
        c.a = 0.7f;
        Gizmos.color = c;
        Gizmos.DrawSphere (transform.position, 0.2f);
    }
}
