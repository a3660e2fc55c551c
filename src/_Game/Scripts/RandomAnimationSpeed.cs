using UnityEngine;

public class RandomAnimationSpeed : MonoBehaviour
{
	// Use this for initialization

	void Start ()
	{
        // Each copy gets a random speed in 0.7–1.25, so identical animations drift apart.
        GetComponent<Animator>().speed = Random.Range(0.7f, 1.25f);
	}
}
