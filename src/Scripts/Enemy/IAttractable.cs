/*
 * Starts an attraction with a given transform, ends it, and reports a position.
 */
using UnityEngine;

public interface IAttractable
{
    void OnAttract(Transform obj);
    void EndAttraction();
    Vector3 GetPosition();
}
