/*
 * Counts accepted objects tagged Fruits inside a trigger and fires onActivateEvent once their
 * number reaches objectsToActivate. Entering and leaving both restart a delayed Timer coroutine,
 * so the counter text and the activation check run only after objects stay put for delay seconds.
 * Dropping below the target on exit fires onDeactivateEvent immediately. When canDeactivate is
 * off, reaching the target locks the counter and makes every counted object ungrabbable.
 * onStartEvent fires three frames after Start.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

public class FruitsCounter : MonoBehaviour
{
    [EnumFlag ("•Accepted Objects")]
    public ObjectKind acceptedObjects;
    [SerializeField] private bool canDeactivate;

    [Header ("Events")]
    [SerializeField] private UnityEvent onStartEvent;
    [SerializeField] private UnityEvent onActivateEvent;
    [SerializeField] private UnityEvent onDeactivateEvent;
    [SerializeField] private UnityEvent onRestoreEvent;

    [Header ("UI Feedback")]
    [SerializeField] private Text counter;
    [SerializeField] private bool finished;
    [SerializeField] private float delay = 1.2f;
    [SerializeField] private int objectsToActivate = 10;
    [SerializeField] private List<GameObject> objectsOn = new List<GameObject> ();
    private Coroutine co;
    private WaitForSeconds m_Delay;
    private bool isActive;

    IEnumerator Start ()
    {
        // This is cached once and reused by every Timer run, so Timer relies on Start having set
        // it.
        m_Delay = new WaitForSeconds (delay);

        yield return null;
        yield return null;
        yield return null;
        onStartEvent.Invoke();
    }

    public int GetObjectsCount()
    {
        return objectsOn.Count;
    }
    public void SetObjectsToFind(int value)
    {
        this.objectsToActivate = value;
    }
    private void OnTriggerEnter (Collider other)
    {
        if (finished || !other.CompareTag ("Fruits")) return;
        IGrabbable grabbable = other.GetComponent<IGrabbable>();
        if (grabbable == null) return;

        // This is a bitmask test: the object's kind must share at least one bit with
        // acceptedObjects; for example, kind 2 against mask 6 gives 2.
        if (((int)acceptedObjects & (int)grabbable.GetKind()) > 0)
        {
            objectsOn.Add (other.gameObject);
            if (co != null) StopCoroutine (co);
            co = StartCoroutine (Timer ());
        }
    }

    private void OnTriggerExit (Collider other)
    {
        if (finished || !other.CompareTag ("Fruits")) return;

        if (objectsOn.Contains (other.gameObject))
        {
            if (co != null) StopCoroutine (co);

            objectsOn.Remove (other.gameObject);
            // Exit updates the shown count at once; the "00" format pads it, so 7 displays as 07.
            if (counter != null)
                counter.text = objectsOn.Count.ToString ("00");

            if (isActive && objectsOn.Count < objectsToActivate)
            {
                isActive = false;
                onDeactivateEvent.Invoke();
            }
            co = StartCoroutine (Timer ());
        }
    }

    private IEnumerator Timer ()
    {
        yield return m_Delay;

        if (counter != null)
            counter.text = objectsOn.Count.ToString ("00");

        if (objectsOn.Count >= objectsToActivate)
        {
            if (!isActive)
            {
                isActive = true;
                onActivateEvent.Invoke();
            }

            //Only when CanDeactivate is FALSE
            if (!canDeactivate)
            {
                // With finished set, both trigger handlers return early, so the counted set can no
                // longer change.
                finished = true;
                //Disable grab fade/deactivate button context and change setup
                for (int i = 0; i < objectsOn.Count; i ++)
                {
                    // Each counted object must carry IGrabbable, ShowContextButton and
                    // SurfaceFriction, or GetComponent returns null here.
                    objectsOn[i].GetComponent<IGrabbable>().SetAvailable(false);
                    objectsOn[i].GetComponent<ShowContextButton>().Deactivate();
                    objectsOn[i].GetComponent<ShowContextButton>().SetActionLabel(ActionTag.none);
                    objectsOn[i].GetComponent<SurfaceFriction>().friction = 0.3f;
                }
            }
        }
    }
}
