
/*
 * A pad in a sequence puzzle that counts as active while an accepted object rests on it. A
 * grabbable tagged Fruits whose kind matches acceptedObjects must stay in the trigger for delay
 * seconds. The pad then activates and reports +1 to its master, and reports -1 when the object
 * leaves. An accepted explosion instead activates the pad for delay seconds after a 0.2 second
 * wait. Once the master reports the puzzle solved, the pad is finished and its collider is off.
 */
using UnityEngine;

public class ObjectSeqComponent : MonoBehaviour, IKillable
{
    [TooltipAttribute("For grabbables is the time that need to rest until count the item.\nFor explosions is the time that it will be active after receive an explosion.")]
    [SerializeField] float delay = 0.5f;

    [EnumFlag("•Accepted Objects")]
    public ObjectKind acceptedObjects;

    [SerializeField] bool acceptExplosion = true;

    public bool activated = false;
    public bool finished = false;

    Coroutine co;
    /// <summary>
    /// Built once in Start, so changing delay later has no effect.
    /// </summary>
    WaitForSeconds m_Delay;
    GameObject objectOver;

    ObjectSeqChecker master;

    // Start is called before the first frame update
    void Start()
    {
        m_Delay = new WaitForSeconds(delay);
    }

    // === SEQ ON ===
    private void OnTriggerEnter(Collider other)
    {
        if (finished) return;

        if (activated) return;

        if (!other.CompareTag("Fruits")) return;

        IGrabbable grabbable = other.GetComponent<IGrabbable>();
        if (grabbable == null) return;


        // Bitwise test: the object counts if its kind shares any flag with the accepted kinds.
        if ((acceptedObjects & grabbable.GetKind()) > 0)
        {
            objectOver = other.gameObject;

            if (co != null)
            {
                StopCoroutine(co);
            }

            co = StartCoroutine(Timer());
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (finished) return;


        // Only the last recorded object counts; leaving before the timer ends cancels it without
        // reporting.
        if (other.gameObject == objectOver)
        {
            if (co != null)
            {
                StopCoroutine(co);
            }

            if (activated)
            {
                if (master != null)
                {
                    master.AddItem(-1);
                }

                activated = false;
            }
        }
    }

    // ------------------------------
    public void SetupMaster(ObjectSeqChecker o)
    {
        master = o;
    }

    /// <summary>
    /// This is called when the puzzle with the object
    /// is SOLVED
    /// </summary>
    public void SetFinish(bool value)
    {
        finished = value;
        // The collider is disabled whatever value is passed.
        GetComponent<Collider>().enabled = false; // little barrier effect
    }

    // COROUTINES ============================================
    System.Collections.IEnumerator Timer()
    {
        yield return m_Delay;
        activated = true;

        if (master != null)
        {
            master.AddItem(1);
        }
    }

    public void ApplyDamage(int damage, Vector3 damageDir, ObjectKind kind)
    {
        if (!acceptExplosion || finished || activated) return;

        if ((kind & acceptedObjects) == 0)
            return;

        if (co != null)
        {
            StopCoroutine(co);
        }

        co = StartCoroutine(ExplosionCount());
    }

    // COROUTINES ============================================

    System.Collections.IEnumerator ExplosionCount()
    {
        // Without a master, the explosion is ignored.
        if (master == null) yield break;

        yield return new WaitForSeconds(0.2f);
        activated = true;
        master.AddItem(1);

        // For example, with delay 0.5 the pad counts from 0.2 to 0.7 seconds after the blast, so
        // explosion pads must overlap in time with the others to solve the puzzle.
        yield return m_Delay;
        master.AddItem(-1);
        activated = false;
    }
}
