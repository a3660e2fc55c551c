/*
 * Keeps the last activated checkpoint, reachable through the static main field set in Awake. Save
 * snapshots the GameMaster checkpoint data, the checkpoint and the player's parent transform,
 * clears the temporary reload subscribers and raises CheckForActives. Load does nothing without a
 * checkpoint. Otherwise it re-parents the player and places it at the spawn point, restores the
 * snapshot, raises the temporary then the durable reload events, and tells the checkpoint to
 * respawn.
 */
using UnityEngine;
using UnityEngine.Events;

public class CheckpointManager : MonoBehaviour
{
    public delegate void MyDelegate();

    public static CheckpointManager main;
    public CheckpointObject lastCheckpoint;
    public CheckPointData storedData;
    public Transform playerParent;

    public event MyDelegate CheckForActives;
    public event MyDelegate OnReload_Temporary;
    public event MyDelegate OnReload_Durable;


    void Awake(){
        main = this;
    }

    void Start(){

    }

    public void Save(CheckpointObject checkpoint) {
        storedData = Singleton<GameMaster>.main.GetCheckPointData();
        lastCheckpoint = checkpoint;
        playerParent = GameObject.FindWithTag("Player").transform.parent;
        // Temporary reload subscribers last only until the next save; durable ones persist across
        // saves.
        OnReload_Temporary = null;
        if (CheckForActives != null)
            CheckForActives();
    }


    public void Load(){
        Debug.Log("CheckpointManager: Loading last checkpoint");
        if(lastCheckpoint == null) {
            Debug.Log("CheckpointManager: No active Checkpoint");
            return;
        }

        Transform player = GameObject.FindGameObjectWithTag("Player").transform;
        player.SetParent(playerParent);
        player.position = lastCheckpoint.spawnPosition.position;
        player.rotation = lastCheckpoint.spawnPosition.rotation;
        player.GetComponent<SeventhController>().DampInertia(0.001F);

        Singleton<GameMaster>.main.OnRestoreCheckpoint(storedData);
        if (OnReload_Temporary != null) OnReload_Temporary();
        if (OnReload_Durable != null) OnReload_Durable();
        lastCheckpoint.Respawn();
    }
}
