/*
 * Nodes of a chain that pass an active state along trigger contacts. A start node is active from
 * Start on. When two ChainNode-tagged colliders touch, each records the other and pushes its own
 * state to the newcomer, unless the newcomer already reaches a start node by another route. On
 * separation, the departing neighbor is deactivated under the same check. SetNodeActive spreads a
 * change depth-first to every neighbor except the caller. An end node that becomes active does not
 * forward the change; it starts a delayed finish that fires an event and a sound.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using FMODUnity;

public class Chain : MonoBehaviour
{
    public enum ChainNode { start, node, end }

    [Header("•Node Configuration")]
    [SerializeField] private ChainNode thisNode = ChainNode.node;
    [SerializeField] private float finishDelay = 0.5f;

    [Header("•Events")]
    [SerializeField] private UnityEvent onActivateEvent;
    [SerializeField] private UnityEvent onDeactivateEvent;
    [SerializeField] private UnityEvent onFinishEvent;

    [Header("•Sounds")]
    [SerializeField] [FMODUnity.EventRef] private string sfx_onFinish = "";

    // PRIVATE------------------------
    private List<Chain> connectedNodes = new List<Chain>();
    private bool isActive = false;
    private bool searching;
    private Coroutine co;


    void Start(){
        if (thisNode == ChainNode.start)
            isActive = true;
    }

    void OnTriggerEnter(Collider other){
        if(!other.CompareTag("ChainNode")) return;

        Chain ch = other.GetComponent<Chain>();
        if (ch == null) return;
        if (connectedNodes.Contains(ch)) return;

        // Both colliders get their own OnTriggerEnter, so each node pushes its state to the other.
        // A node that is linked to a start elsewhere is left as it is.
        if(!ch.IsConnectedToStart(this))
            ch.SetNodeActive(isActive, this);
            

        connectedNodes.Add(ch);
    }


    void OnTriggerExit(Collider other){
        if(!other.CompareTag("ChainNode")) return;

        Chain ch = other.GetComponent<Chain>();
        if (ch == null) return;

        if (!connectedNodes.Contains(ch)) return;
        connectedNodes.Remove(ch);
           
        if(!ch.IsConnectedToStart(this))
            ch.SetNodeActive(false, this);
    }

    public void SetNodeActive(bool value, Chain owner){
        // Start nodes ignore changes. The isActive comparison ends propagation loops, because a
        // node already in the requested state returns without visiting its neighbors.
        if (thisNode == ChainNode.start) return;
        if (isActive == value) return;
        isActive = value;

        if (value) onActivateEvent.Invoke();
        else onDeactivateEvent.Invoke();

        if (thisNode == ChainNode.end) {
            if (value) {
                if (co != null) StopCoroutine(co);
                co = StartCoroutine(Finish());
                return;
            } else {
                if (co != null) StopCoroutine(co);
            }
        }

        for (int i = 0; i < connectedNodes.Count; i++) {
            if (connectedNodes[i] == owner) continue;
            connectedNodes[i].SetNodeActive(value, this);
        }
    }


    public ChainNode GetNodeType() { return thisNode; }
    public bool IsConnectedToStart(Chain owner) {
        if (thisNode == ChainNode.start) return true;
        // searching marks nodes on the current path, so a cycle returns false instead of recursing
        // forever. The finally block clears it even on an early return.
        if (searching) return false;

        searching = true;
        try {
            for (int i = 0; i < connectedNodes.Count; i++) {
                if (connectedNodes[i] == owner) continue;

                if (connectedNodes[i].GetNodeType() == ChainNode.start) return true;
                if (connectedNodes[i].IsConnectedToStart(this)) return true;
            }
        } finally {
            searching = false;
        }

        return false;
    }

    IEnumerator Finish() {
        // Polls Time.time each frame until finishDelay seconds have passed. Deactivating the end
        // node stops this coroutine before it fires.
        float t = Time.time + finishDelay;
        while (t > Time.time)
            yield return null;

        onFinishEvent.Invoke();
        RuntimeManager.PlayOneShot(sfx_onFinish, transform.position);
    }

}
