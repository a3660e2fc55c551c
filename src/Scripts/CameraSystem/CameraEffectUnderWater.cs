/*
 * Adds nothing to the inherited material blit and exists as its own component type.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CameraEffectUnderWater : CameraEffect
{

}
