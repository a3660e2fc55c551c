/*
 * Uses the inherited blit; CameraFXControl drives its material's _Amount value.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CameraEffectWaterDrops : CameraEffect
{

}
