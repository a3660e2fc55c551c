using UnityEngine;

public class StateMachine<T> : MonoBehaviour 
{
	[Header("State Machine Debug")]
	public bool debug = true;

	public State<T> currentState;
	public State<T> lastState;

	[HideInInspector] public bool inTransition = false;
	[HideInInspector] public float lastTransition;
	
	public void ChangeState(State<T> newState)
	{
		// Calls made from EnterState or ExitState during a change are dropped, not queued.
		if (inTransition) return;

		if (newState == currentState)
		{
			if (debug) Debug.Log("Cannot change to the same state: "+newState+" | Time: "+Time.time);
			return;
		}
		
		//FLAG to block calls while in transition
		inTransition = true;

		//Execute any exit code for the current state
		if(currentState != null)
			currentState.ExitState(newState);
		
		//Swith states
		lastState = currentState;
		currentState = newState;
		
		//Debug transitions
		if (debug) Debug.Log(lastState + "  ⇒  " + currentState + " | Time: " + Time.time);
		
		//Execute any entering code for the new state
		currentState.EnterState();

		//Swicthed
		lastTransition = Time.time;

		//End transition FLAG
		inTransition = false;
	}

	/// <summary>
	/// Setup the states with an object that owns the states.
	/// </summary>
	/// <param name="owner"></param>
	/// <param name="values"></param>
	public void SetupStates (T owner, params State<T>[] values)
	{
		// Every state needs Setup before use so that its owner is set.
		foreach (State<T> e in values)
		{
			e.Setup(owner);
		}
	}
}

/// <summary>
/// Base class extended by each state.
/// </summary>
public abstract class State<T> 
{
	public T owner;   //OWNER OF THIS STATE/COMPONENT

	public void Setup (T _owner)
	{
		owner = _owner;
	}

	public virtual void EnterState() {}  //EXECUTE CODE BEFORE ENTERING A STATE
	public virtual void ExitState(State<T> nextState = null) {}   //EXECUTE CODE BEFORE EXITING A STATE
	public virtual void UpdateState() {}     //THE LOGIC CODE OF THIS STATE
	public virtual void LateUpdateState() {}
	public virtual void FixedUpdateState() {}     //THE RIGIDBODY/PHYSICS CODE OF THIS STATE
	public virtual void OnTriggerEnter(Collider other){}
	public virtual void OnTriggerExit(Collider other){}
}
