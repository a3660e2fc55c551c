/*
 * Handles a breakable object that loses health from kills or presses, then plays its destroy
 * events, particles and sound once health reaches zero. At each checkpoint it registers Restore
 * for reload only while it is still intact. As a result, an object already destroyed when a
 * checkpoint is taken stays destroyed after a reload.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.Events;

public class DestructibleObject : MonoBehaviour, IKillable, IPressable, IRestorable
{
    [Header("Behaviour")]
    [SerializeField]
    private int health = 1;
    [SerializeField]
    private bool receiveIKillable = true;
    /// <summary>
    /// This is a flag mask. A kill reaches the object only when its ObjectKind shares a bit with
    /// this mask.
    /// </summary>
    [SerializeField]
    private ObjectKind destructibleBy = ObjectKind.mushroom;
    [SerializeField]
    private bool receiveIPressable = true;

    [SerializeField]
    private UnityEvent onDestroyEvent;
    [SerializeField]
    private UnityEvent onRestoreEvent;

    [Header("Visual Effects")]
    [SerializeField]
    private ParticleSystem fxDamage;
    [SerializeField]
    private ParticleSystem fxDestroy;

    [Header("Sound Effects")]
    [EventRef]
    [SerializeField]
    private string sfx_DestroyRock;

    private bool isActiveInScene = true;
    private int initialHealth = 1;

    // Start is called before the first frame update
    void Start()
    {
        // The serialized starting health is remembered here so Restore can refill to it.
        initialHealth = health;
        CheckpointManager.main.CheckForActives += CheckState;
    }

    /// <summary>
    /// This runs when CheckpointManager raises CheckForActives. It adds Restore to the reload list
    /// only if the object has not been destroyed.
    /// </summary>
    void CheckState()
    {
        if (isActiveInScene)
            CheckpointManager.main.OnReload_Temporary += Restore;
    }

    public void DestroyObject()
    {
        isActiveInScene = false;
        onDestroyEvent.Invoke();
        if (fxDestroy != null)
            fxDestroy.Play();
        RuntimeManager.PlayOneShot(sfx_DestroyRock, transform.position);
    }

    public void ApplyDamage(int damage)
    {
        health -= damage;
        if (fxDamage != null)
            fxDamage.Play();
        // For example, health 3 hit by 2 leaves 1. A second hit of 2 reaches -1 and destroys the
        // object.
        if (health <= 0)
            DestroyObject();
    }

    public void Restore()
    {
        onRestoreEvent.Invoke();
        health = initialHealth;

        isActiveInScene = true;
    }

    public void ApplyDamage(int damage, Vector3 damageDir, ObjectKind kind)
    {
        if (!receiveIKillable)
            return;
        if ((kind & destructibleBy) == 0)
            return;

        ApplyDamage(damage);
    }

    /// <summary>
    /// A press always does 1 damage, and this always returns false.
    /// </summary>
    public bool Press(IKillable attackOwner)
    {
        if (!receiveIPressable)
            return false;

        ApplyDamage(1);
        return false;
    }
}
