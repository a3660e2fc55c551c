/*
 * Starts a camera shot and freezes the player while the button interaction runs, and ends both
 * when it stops.
 */
using UnityEngine;

public class ButtonInteractTrigger : ButtonInteractable
{
    [SerializeField] private CameraPoint cameraPoint;

    private bool isActive = false;
    public override void ButtonStartInteraction()
    {
        // Both start and end push lastAction one second past now.
        lastAction = Time.time + 1f;
        isActive = true;
        cameraPoint.StartShot();
        GameMaster.main.StaticPlayer = true;
    }
    public override void ButtonEndInteraction()
    {
        lastAction = Time.time + 1f;
        isActive = false;
        cameraPoint.EndShot(false);
        GameMaster.main.StaticPlayer = false;
    }
}
