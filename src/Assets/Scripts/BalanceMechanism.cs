/*
 * A trigger pad that turns on when a "Fruits"-tagged object enters it and that object's IGrabbable
 * kind shares a flag with interactWith; turning on fires onInteractEvent and plays a solve sound.
 * When canRelease is set, a matching fruit that leaves can turn the pad off again. The pad tracks
 * the fruits inside it so that Restore can call Restore on each of them. It subscribes Restore to
 * the checkpoint reload only if it is still off when CheckForActives runs, so a pad that is on
 * then is not reset.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class BalanceMechanism : MonoBehaviour, IInteractable, IRestorable
{
    [EnumFlag("Interact With")]
    public ObjectKind interactWith;

    [SerializeField] private bool canRelease = true;
    [SerializeField] private Color displayColor;
    [SerializeField] private Renderer meshRenderer;
    [SerializeField] private CameraPoint cameraView;

    [Header("Events")]
    [SerializeField] private UnityEvent onInteractEvent;
    [SerializeField] private UnityEvent onReleaseEvent;
    [SerializeField] private UnityEvent onRestoreEvent;

    [Header("Sound Effects")]
    [SerializeField] private AudioSource sfxSource;
    [SerializeField] private SfxClip sfxOnSolve;


    public List<GameObject> objectsAbove = new List<GameObject>();

    private bool isOn;

    int objs;

    // Use this for initialization
    void Start()
    {
        meshRenderer.material.color = displayColor;
        CheckpointManager.main.CheckForActives += CheckStatus;
    }

    private void OnDestroy()
    {
        CheckpointManager.main.CheckForActives -= CheckStatus;
    }

    void CheckStatus()
    {
        if (!isOn)
            CheckpointManager.main.OnReload_Temporary += Restore;
    }

    public void Interact()
    {
        isOn = true;
        onInteractEvent.Invoke();
        sfxSource.PlayOneShot(sfxOnSolve.clip, sfxOnSolve.volume);
    }

    private void OnTriggerEnter(Collider other)
    {
        // Once the pad is on, further entries are ignored entirely, so objs rises by at most one
        // per on-cycle and new fruits are not added to objectsAbove.
        if (isOn)
            return;

        if (!other.CompareTag("Fruits"))
            return;

        objectsAbove.Add(other.gameObject);

        IGrabbable grab = other.GetComponent<IGrabbable>();

        if (grab == null)
            return;

        ObjectKind kind = grab.GetKind();

        // This is a bitwise AND of the flag sets; zero means the object's kind is not one this pad
        // reacts to.
        if ((interactWith & kind) <= 0)
            return;

        Interact();
        objs++;
    }

    private void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag("Fruits"))
            return;

        // Removal happens before the on and canRelease checks, so objectsAbove stays accurate even
        // when the pad is off or cannot release.
        if (objectsAbove.Contains(other.gameObject))
            objectsAbove.Remove(other.gameObject);

        if (!isOn || !canRelease)
            return;

        IGrabbable grab = other.GetComponent<IGrabbable>();

        if (grab == null)
            return;

        ObjectKind kind = grab.GetKind();

        if ((interactWith & kind) <= 0)
            return;

        // With one counted object, its leaving drops objs to 0 and fires onReleaseEvent.
        objs--;
        if (objs <= 0)
        {
            onReleaseEvent.Invoke();
        }
        isOn = false;
    }

    public void StartInteraction()
    {
        cameraView.StartShot();
    }

    public void Restore()
    {
        IRestorable restore;
        foreach (var obj in objectsAbove)
        {
            restore = obj.GetComponent<IRestorable>();

            if (restore != null)
                restore.Restore();
        }

        onRestoreEvent.Invoke();
        isOn = false;
        objs = 0;
    }
}
