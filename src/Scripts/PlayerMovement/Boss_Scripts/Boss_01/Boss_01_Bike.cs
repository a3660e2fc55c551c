/*
 * Breakable bike prop in the boss arena. Once canDestroy is set, any damage hides the bike, shows
 * a prize, raises onDestroyEvent and sets a bit in the game flags, and a set bit keeps the bike
 * hidden on later loads. Stomps only play an animation. At each checkpoint an undestroyed bike
 * records canDestroy and subscribes Restore, which brings the bike back on reload with the
 * recorded value.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Boss_01_Bike : MonoBehaviour, IKillable, IPressable
{
    [SerializeField] private Collider bikeCollider = default;
    [SerializeField] private GameObject bikeArt = default;
    [SerializeField] private GameObject prizeObject = default;
    [SerializeField] private UnityEvent onDestroyEvent = default;
    [SerializeField] private UnityEvent onRestoreEvent = default;
    [SerializeField] private bool canDestroy = default;
    private Animator anim;

    private bool isDestroyed;

    public void SetDestroy(bool value)
    {
        canDestroy = value;
    }

    IEnumerator Start()
    {
        yield return null;

        // Checks the same bit that ApplyDamage sets; if it is set, the bike stays hidden and no
        // checkpoint subscription is made.
        if((GameMaster.main.LocalGameData.gamebools_01 & 0b00000000000000100000000000000000) > 0)
        {
            SetBikeActive(false);
            yield break;
        }

        anim = GetComponent<Animator>();

        CheckpointManager.main.CheckForActives += CheckState;
        yield return null;
        yield return null;
        prizeObject.SetActive(false);
    }

    void OnDestroy()
    {
        CheckpointManager.main.CheckForActives -= CheckState;
    }

    /// <summary>
    /// The damage amount, direction and kind are all ignored; canDestroy alone decides whether the
    /// hit breaks the bike.
    /// </summary>
    public void ApplyDamage(int damage, Vector3 damageDir, ObjectKind kind)
    {
        if(!canDestroy) { return; }
        prizeObject.SetActive(true);
        onDestroyEvent.Invoke();
        SetBikeActive(false);
        isDestroyed = true;

        GameMaster.main.LocalGameData.gamebools_01 |= 0b00000000000000100000000000000000;
    }

    public bool Press(IKillable attackOwner)
    {
        anim.SetTrigger("stomp");
        return true;
    }

    public void Press()
    {
        anim.SetTrigger("stomp");
    }

    private void SetBikeActive(bool value)
    {
        bikeCollider.enabled = value;
        bikeArt.SetActive(value);
    }

    bool s_canDestroy;
    /// <summary>
    /// The snapshot lets a reload undo any SetDestroy call made after the checkpoint.
    /// </summary>
    void CheckState()
    {
        if(isDestroyed) { return; }
        s_canDestroy = canDestroy;
        CheckpointManager.main.OnReload_Temporary += Restore;
    }

    void Restore()
    {
        onRestoreEvent.Invoke();
        prizeObject.SetActive(false);
        SetBikeActive(true);
        isDestroyed = false;
        canDestroy = s_canDestroy;
    }
}
