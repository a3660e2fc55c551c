/*
 * Swings every listed cog between its own min and max angle about its own axis, in a triangle
 * pattern. All cogs share one time value, one curve and moveTime per half swing. Start converts
 * each cog's axis choice into a direction vector once. holdBack, set through SetHoldBack, lets the
 * cogs finish their return and then hold at the start of the cycle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RotatingCogs : MonoBehaviour
{
	public bool holdBack;
	// holdBack is used when signal is over to force all going to the first position.
	// There we use an external function to set it again false.

	[Serializable]
	public class Cog
	{
		public Transform cogTransform;
		public float minAngle;
		public float maxAngle;
		public A axis;
		[HideInInspector]
		public float rotatedAngle;
		[HideInInspector]
		public Vector3 dir;
	}

	public List<Cog> cogs = new List<Cog>();

	public float moveTime = 5;

	public enum A {x,y,z};
	
	public bool loop = true;
	public bool timeLocked = true;
	

	private bool clockwise = true;

	public AnimationCurve curve = new AnimationCurve(new Keyframe(0,0), new Keyframe(1,1));

	[Space(8)]
    public Renderer rendRef;
	public bool disableWhenNotVisible;

	private float t; private float f;

	// Use this for initialization
	void Start () 
	{
		t=0;

		if (!loop) 
		{
			timeLocked = false;
		}

		for (int i = 0; i < cogs.Count; i++)
		{
			switch(cogs[i].axis)
			{
				case A.x: cogs[i].dir = Vector3.right; break;
				case A.z: cogs[i].dir = Vector3.forward; break;
				default:  cogs[i].dir = Vector3.up; break;
			}
		}

	}
	
	// Update is called once per frame
	void Update ()
	{
		if(disableWhenNotVisible)
			if(!rendRef.isVisible)
				return;

		// Once pinned at the start position, time stops advancing until SetHoldBack(false) is
		// called.
		if(holdBack && clockwise && f == 0)
			return;

		t = (timeLocked) 
			? Time.time / moveTime
			: t + ( Time.deltaTime/moveTime );

		f = t%2;

		// A non-looping run stops after one full cycle (t of 2).
		if (!loop) 
		{
			if (t >= 2) 
			{
				t = 0;
				enabled = false;
				return;
			}
		}

		// While held back and returning, once raw f wraps past 2 into a new cycle it is pinned to
		// 0, so the cogs land at minAngle instead of starting the next swing.
		if(holdBack && !clockwise && f < 1)
			f = 0;

		clockwise = f < 1;

		f = 1 - Mathf.Abs(f-1);

		for (int i = 0; i < cogs.Count; i++)
		{
			cogs[i].rotatedAngle = (clockwise) ? 
								Mathf.Lerp(cogs[i].minAngle, cogs[i].maxAngle, curve.Evaluate(f) )
								:
								Mathf.Lerp(cogs[i].maxAngle, cogs[i].minAngle, curve.Evaluate(1-f) );

			cogs[i].cogTransform.localRotation = Quaternion.Euler(cogs[i].dir * cogs[i].rotatedAngle);
		}
	}

	public void SetHoldBack(bool value)
	{
		holdBack = value;
	}
}
