/*
 * Switches a player's camera to a set x angle, and optionally a set y angle and distance, while
 * that player is inside this trigger. It puts the earlier view back when the player leaves. The
 * main player and the secondary player take parallel branches, and each branch has its own enter
 * counter, saved view and static owner id. Entering saves the camera's current angles and
 * distance, claims ownership and starts the angle change. Exiting restores the view only if this
 * instance still owns that camera. The main player's saved values also take part in checkpoint
 * save and reload.
 */
using UnityEngine;

public class CameraChangerTrigger : MonoBehaviour
{
    [SerializeField] private float horizontalAngleView = 30f;
    [SerializeField] private float cameraDistance = 10f;
    [SerializeField][Space(8)] private bool resetCameraWhenExit = true;
    [SerializeField][Space(8)] private bool changeVerticalAngle = false;
    [SerializeField] private float verticalAngleView = 0f;
    [SerializeField][Space(8)] private bool changeDistance = false;

    /// <summary>
    /// These statics are shared by every trigger. instances hands out ids, and activeId and
    /// secActiveId hold the id of the trigger that last changed each camera, so leaving an older
    /// overlapping zone does not undo a newer one.
    /// </summary>
    private static int instances = 0;
    private static int activeId = -1;
    private static int secActiveId = -1;
    private int myId;

    //admin for trigger enter
    private int mainTriggersIn = 0;
    private int secTriggersIn = 0;

    //Saved data
    private float lastCameraXAngle;
    private float lastCameraYAngle;
    private float lastCameraDistance;
    private float secLastCameraXAngle;
    private float secLastCameraYAngle;
    private float secLastCameraDistance;

    private CameraView secCameraView;
    private SavedData s_data;
    private void Start()
    {
        // Ids are unique per instance within a run and follow the order in which Start runs.
        myId = instances;
        instances++;

        GameObject secPlayerCamObj = GameObject.FindGameObjectWithTag("SecPlayerCameraView");
        if (secPlayerCamObj != null)
        {
            secCameraView = secPlayerCamObj.GetComponent<CameraView>();
        }

        //Checkpoint
        CheckpointManager.main.CheckForActives += SaveCheckpointData;
        CheckpointManager.main.OnReload_Durable += LoadCheckpointData;
    }
    private void OnDestroy()
    {
        CheckpointManager.main.CheckForActives -= SaveCheckpointData;
        CheckpointManager.main.OnReload_Durable -= LoadCheckpointData;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            // This counts the player's overlapping colliders. The test uses the value before the
            // increment, so only the first collider acts: with two colliders, 0→1 acts and 1→2
            // returns.
            if (mainTriggersIn++ > 0) return;

            lastCameraXAngle = CameraView.main.targetAngles.x;
            lastCameraYAngle = CameraView.main.targetAngles.y;
            lastCameraDistance = CameraView.main.GetCamDistance;

            // Without changeVerticalAngle the camera keeps its current y angle, so only the x
            // angle changes.
            float _vertAngleView = (changeVerticalAngle? verticalAngleView : lastCameraYAngle);

            // Claiming ownership here lets a later exit from another overlapping trigger leave
            // this view alone.
            activeId = myId;
            CameraView.main.SetCameraAngle(horizontalAngleView, _vertAngleView);
            if (changeDistance) CameraView.main.SetCamDistance(cameraDistance);
        }
        else if(other.CompareTag("SecPlayer"))
        {
            if (secTriggersIn++ > 0) return;

            secLastCameraXAngle = secCameraView.targetAngles.x;
            secLastCameraYAngle = secCameraView.targetAngles.y;
            secLastCameraDistance = secCameraView.GetCamDistance;

            float _vertAngleView = (changeVerticalAngle? verticalAngleView : secLastCameraYAngle);

            secActiveId = myId;
            secCameraView.SetCameraAngle(horizontalAngleView, _vertAngleView);
            if (changeDistance) secCameraView.SetCamDistance(cameraDistance);
        }

    }

    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            // Only the last collider to leave gets past this: with two colliders, 2→1 returns and
            // 1→0 restores.
            if (--mainTriggersIn > 0) return;

            // If another trigger has claimed the camera since, its view stays.
            if (resetCameraWhenExit && activeId == myId)
            {
                CameraView.main.SetCameraAngle(lastCameraXAngle, lastCameraYAngle);
                if (changeDistance) CameraView.main.SetCamDistance(lastCameraDistance);
            }

        }
        else if (other.CompareTag("SecPlayer"))
        {
            if (--secTriggersIn > 0) return;

            if (resetCameraWhenExit && secActiveId == myId)
            {
                secCameraView.SetCameraAngle(secLastCameraXAngle, secLastCameraYAngle);
                if (changeDistance) secCameraView.SetCamDistance(secLastCameraDistance);
            }
        }
    }

    //Checkpoint
    private void SaveCheckpointData()
    {
        // Only the main player's saved view is stored; the secondary player's values are not
        // checkpointed.
        s_data.lastCameraDistance = lastCameraDistance;
        s_data.lastCameraXAngle = lastCameraXAngle;
        s_data.lastCameraYAngle = lastCameraYAngle;
    }
    private void LoadCheckpointData()
    {
        StartCoroutine(LoadData());
    }

    private System.Collections.IEnumerator LoadData()
    {
        //Wait a bit before start
        yield return null;

        // These values are copied back on the frame after the reload event, not during it.
        lastCameraDistance = s_data.lastCameraDistance;
        lastCameraXAngle = s_data.lastCameraXAngle;
        lastCameraYAngle = s_data.lastCameraYAngle;
    }

    private struct SavedData
    {
        public float lastCameraXAngle;
        public float lastCameraYAngle;
        public float lastCameraDistance;
    }
}
