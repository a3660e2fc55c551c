using UnityEngine;

// Receives the trigger messages of the colliders of its children
public interface IParentTrigger
{
    void OnChildTriggerEnter(Collider other);
    void OnChildTriggerExit(Collider other);
}
