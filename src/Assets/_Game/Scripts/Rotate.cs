/*
 * Spins the object about a world or local axis at speed degrees per second, skipping frames while
 * its renderer is offscreen.
 */
using UnityEngine;

public class Rotate : MonoBehaviour {
	
	public float speed = 1f;
	public A axis = A.y;

	public Space space = Space.World;

	public Renderer rend;

	private bool theresRenderer = true;

	public enum A {x,y,z};

	// Use this for initialization
	void Start ()
	{
		if (rend == null) {
			rend = GetComponent<Renderer> ();
			if (rend==null) {
				Debug.LogWarning("Rotate: There's no Renderer Component in the Game Object '" + name + "'." );
				theresRenderer = false;
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		// If no renderer was found, theresRenderer is false and rotation runs every frame
		// regardless of visibility.
		if (theresRenderer)
			if (!rend.isVisible) 
				return;

		Vector3 dir;

		switch (axis) {
		case A.x: dir = Vector3.right; break;
		case A.z: dir = Vector3.forward; break;
		default: dir = Vector3.up; break;
		}

		transform.Rotate (dir, Time.deltaTime* speed , space);

	}
}
