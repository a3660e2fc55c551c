using UnityEngine;

/// <summary>
/// Passes the trigger messages of this child collider to the IParentTrigger in its parents.
/// </summary>
[RequireComponent(typeof(Collider))]
public class ChildTrigger : MonoBehaviour {
    private void OnTriggerEnter(Collider other) {
        GetComponentInParent<IParentTrigger>().OnChildTriggerEnter(other);
    }

    private void OnTriggerExit(Collider other) {
        GetComponentInParent<IParentTrigger>().OnChildTriggerExit(other);
    }
}
