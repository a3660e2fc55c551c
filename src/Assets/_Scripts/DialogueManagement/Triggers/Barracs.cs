/*
 * Hides every child of a group of enemies and releases them one at a time toward the player while
 * the player stays inside the trigger. enemiesOut is both the spawn cursor and the count of
 * released enemies. SpawEnemies advances it, and RestoreBarracs rebuilds it. The CheckpointManager
 * snapshots which enemies are active through SaveCheckpointState, and on reload RestoreBarracs
 * puts the inactive ones back at the group origin.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class Barracs : MonoBehaviour
{    
    [SerializeField] private Renderer navmeshCollider;
    [SerializeField] private Transform enemiesGroup;
    [SerializeField] private GameObject triggerCollider;
    [Header("•Spawn Configuration")]
    [SerializeField] private float spawnInterval = 1;

    public List<GameObject> enemiesInside = new List<GameObject>();
    public List<bool> enemiesActives = new List<bool>();

    public bool isTriggered = false;
    public int enemiesOut;
    Coroutine co;


    private IEnumerator Start() 
    {
        // Setup runs one frame after Start begins, so enemiesInside is empty until then.
        yield return null;
        Initialize();

        // enemiesActives is parallel to enemiesInside by index. Right after Initialize, every
        // entry is false because every child was deactivated.
        for (int i = 0; i < enemiesInside.Count; i++)
            enemiesActives.Add(enemiesInside[i].activeInHierarchy);

        CheckpointManager.main.CheckForActives += SaveCheckpointState;
        SaveCheckpointState();
    }

    void OnDestroy() 
    {
        CheckpointManager.main.CheckForActives -= SaveCheckpointState;
    }

    void SaveCheckpointState()
    {
        for (int i = 0; i < enemiesInside.Count; i++)
            enemiesActives[i] = enemiesInside[i].activeInHierarchy;

        // This subscription is added on every snapshot, including the one made in Start.
        CheckpointManager.main.OnReload_Temporary += RestoreBarracs;
    }

    void RestoreBarracs()
    {
        if(co != null) StopCoroutine(co);
        isTriggered = false;
        triggerCollider.GetComponent<Collider>().enabled = true;

        enemiesOut = 0;
        // Enemies that were inactive at the snapshot are reset and stay inactive. Active ones are
        // counted, so with 5 enemies and 2 already out, spawning resumes at index 2.
        for (int i = 0; i < enemiesInside.Count; i++)
        {
            if(enemiesActives[i] == false)
            {
                IRestorable iRestorable = enemiesInside[i].GetComponent<IRestorable>();
                if (iRestorable != null)
                    iRestorable.Restore();

                enemiesInside[i].transform.localPosition = Vector3.zero;
                enemiesInside[i].transform.localRotation = Quaternion.identity;
                enemiesInside[i].SetActive(enemiesActives[i]);
            }
            else
                enemiesOut++;
        }
    }

    void Initialize()
    {
        navmeshCollider.enabled = false;
        triggerCollider.GetComponent<Collider>().isTrigger = true;
        for (int i = 0; i < enemiesGroup.childCount; i++)
        {
            Transform t = enemiesGroup.GetChild(i);
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.gameObject.SetActive(false);
            enemiesInside.Add(t.gameObject);
        }
    }

    void OnTriggerEnter(Collider other) 
    {
        // Only the player starts spawning, and only once until it leaves or a reload clears
        // isTriggered.
        if(isTriggered || !other.CompareTag("Player")) 
            return;

        isTriggered = true;
        if(co != null) StopCoroutine(co);
        co = StartCoroutine(SpawEnemies(other.transform));
    }

    void OnTriggerExit(Collider other) 
    {
        if(!isTriggered || !other.CompareTag("Player")) 
            return;
        
        isTriggered = false;
        // enemiesOut is kept, so re-entering continues with the next unreleased enemy instead of
        // starting over.
        if(co != null) StopCoroutine(co);
    }

    IEnumerator SpawEnemies(Transform player)
    {
        WaitForSeconds wait = new WaitForSeconds(spawnInterval);

        // One enemy every spawnInterval seconds. Its destination is set once, to where the player
        // stood at that moment.
        while(enemiesOut < enemiesInside.Count)
        {
            enemiesInside[enemiesOut].SetActive(true);
            enemiesInside[enemiesOut++].GetComponent<NavMeshAgent>().SetDestination(player.position);

            yield return wait;
        }
    }
}
