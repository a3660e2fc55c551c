/*
 * Camera point that ends itself timer seconds after starting and can freeze the player while it
 * runs. A static count of freezing timed points sets GameMaster's StaticPlayer on when the first
 * one starts and off when the last one ends. The flag stays on when the next camera in the chain
 * is another freezing timed point, so the player stays frozen across the handover.
 */
using UnityEngine;

public class CameraPointTimed : CameraPoint
{
    public bool FreezePlayer { get { return freezePlayer; } }

    [SerializeField] float timer = 2.5f;
    [SerializeField] bool freezePlayer = true;
    static int activeCameras;

    public override void StartShot()
    {
        // Checked here as well, because base.StartShot returning early would not stop the freeze
        // and timer steps below.
        if (CameraSystemManager.activeId == myId) return;
        base.StartShot();
        StartShotComplement();
        Invoke("TimedEndShot", timer);
    }

    public override void StartShot(System.Action callback)
    {
        if (CameraSystemManager.activeId == myId) return;
        base.StartShot(callback);
        StartShotComplement();
        Invoke("TimedEndShot", timer);
    }

    void StartShotComplement()
    {
        if (freezePlayer)
        {
            // Only the first freezing point sets the flag; later ones just raise the count.
            if (activeCameras <= 0)
            {
                Singleton<GameMaster>.main.StaticPlayer = true;
            }
            activeCameras++;
        }
    }

    public void TimedEndShot()
    {
        EndShot();
    }

    public override void EndShot(bool breakSequence = false)
    {
        // Cancels the pending timer so that ending early, for example from a trigger, is not
        // followed by a second EndShot.
        CancelInvoke("TimedEndShot");
        if (freezePlayer)
        {
            activeCameras--;
            if (activeCameras <= 0)
            {
                CameraPointTimed nextTimed = nextCamera as CameraPointTimed;
                // When the chain continues into another freezing timed point, StaticPlayer stays
                // true; that point's StartShot then finds the count at zero and counts again from
                // there.
                if (nextCamera == null || nextTimed == null || !nextTimed.FreezePlayer)
                {
                    Singleton<GameMaster>.main.StaticPlayer = false;
                }
            }
        }
        // Runs after the freeze bookkeeping, so nextCamera's StartShot sees the updated count.
        base.EndShot(breakSequence);
    }

    //Gizmos
    private void OnDrawGizmos()
    {
        if (transform.parent != null)
        {
            Gizmos.color = new Color(0f, 0f, 0f, 0.5f);
            Gizmos.DrawLine(transform.position, transform.parent.position);
        }
            
        Gizmos.DrawIcon(transform.position, "CameraPointTimed Icon.psd", true);

        //Frustum
        Gizmos.color = Color.cyan;
        Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
        Gizmos.DrawFrustum(Vector3.forward * 0.2f, 20f, 1f, 0.3f, 1f);
    }
}
