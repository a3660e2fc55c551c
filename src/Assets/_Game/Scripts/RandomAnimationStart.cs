/*
 * Each time it is enabled, waits a random 2 to 8 seconds and then rebinds the Animator, which
 * restarts its animation.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class RandomAnimationStart : MonoBehaviour
{

	void OnEnable()
	{
		Debug.Log("Enable");
		float t = Random.Range(2f, 8f);
		
		Invoke("RebindAnim", t);
	}
	
	void RebindAnim()
	{
		GetComponent<Animator>().Rebind();
		Debug.Log("Rebind");
	}
	

}
