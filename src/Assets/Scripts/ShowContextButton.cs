/*
 * Shows a context action prompt through ContextControl while the player is near this object and
 * facing it, optionally only while grabbing. LateUpdateState checks grab state, distance and view
 * angle against the PlayerMaster's values, then calls Activate or Deactivate, which add or remove
 * the action and fire events. Every change goes through a cooldown shared by all instances.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShowContextButton : MonoBehaviour {
    [Header("Context Display")]
    [SerializeField]
    private inButton _inButton;

    [SerializeField]
    private ActionTag _actionTag;

    [SerializeField]
    private int depth;

    [SerializeField]
    private bool grabbingRequired;

    [SerializeField]
    private bool runInLateUpdate;

    private float actionInterval = 0.6f;

    [Header("Events")]
    [SerializeField]
    private UnityEngine.Events.UnityEvent onActivateEvent;
    [SerializeField]
    private UnityEngine.Events.UnityEvent onDeactivateEvent;

    private Transform player;
    private PlayerMaster playerMaster;
    private Rigidbody rb;

    private bool active;

    /// <summary>
    /// Static, so a state change by any instance, or a SetInterval call, delays changes on all of
    /// them.
    /// </summary>
    private static float lastAction;

    private void Start() {
        player = GameObject.FindGameObjectWithTag("Player").transform;
        playerMaster = player.GetComponent<PlayerMaster>();
    }

    public void SetInterval(float value) {
        lastAction = Time.time + value;
    }

    private void LateUpdate() {
        if (runInLateUpdate) {
            LateUpdateState();
        }
    }

    public void LateUpdateState() {
        if (lastAction > Time.time)
            return;

        if (playerMaster == null)
            return;

        // True when grabbing does not match the requirement: grabbing is required but the player
        // is not grabbing, or it is not required but the player is grabbing.
        if (grabbingRequired == !playerMaster.isGrabbing) {
            if (active)
                Deactivate();
            return;
        }

        Vector3 dirVector = transform.position - player.position;

        if (dirVector.sqrMagnitude >= (playerMaster.grabRadius * playerMaster.grabRadius)) {
            Deactivate();
            return;
        }

        // Facing test: with grabMinSight 0.5, the object must lie within about 60 degrees of the
        // player's forward.
        if (Vector3.Dot(player.forward, dirVector.normalized) <= playerMaster.grabMinSight) {
            Deactivate();
            return;
        }

        Activate();
    }

    public void Activate() {
        if (active)
            return;

        if (lastAction > Time.time)
            return;

        active = true;
        lastAction = Time.time + actionInterval;

        ContextControl.main.Add(_actionTag, depth, _inButton);

        onActivateEvent.Invoke();
    }

    public void Deactivate() {
        if (!active)
            return;
        
        active = false;
        lastAction = Time.time + actionInterval;

        ContextControl.main.Remove(_actionTag, _inButton);

        onDeactivateEvent.Invoke();
    }

    public void SetActionLabel(ActionTag newActionTag) {
        _actionTag = newActionTag;
    }
}
