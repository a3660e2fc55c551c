/*
 * A timed trap that alternates the animator triggers "attack" and "release". After startDelay plus
 * openedTime it attacks, waits closedTime, releases, waits openedTime, and repeats. Both colliders
 * start switched off.
 */
using UnityEngine;

public class Trap01 : MonoBehaviour
{
    [Header("•Behaviour")]
    [SerializeField] private float openedTime = 3;
    [SerializeField] private float closedTime = 3;
    [SerializeField] private float startDelay = 0;

    [Header("•Colliders")]
    [SerializeField] private GameObject mainCollider;
    [SerializeField] private GameObject damageCollider;

    private Animator anim;
    private float lastAction;
    private bool isClosed;
	void Start ()
    {
        anim = GetComponent<Animator>();
        lastAction = Time.time + openedTime + startDelay;
        SetClosed(0);
    }

    void SetClosed(int value)
    {
        mainCollider.SetActive(value == 0 ? false : true);
        damageCollider.SetActive(value == 0 ? false : true);
    }

    private void Update()
    {
        if (lastAction > Time.time)
            return;

        // The wait is chosen before isClosed flips, so closedTime follows an attack and openedTime
        // follows a release.
        lastAction = Time.time + (isClosed ? openedTime : closedTime);

        if (isClosed)
        {
            anim.SetTrigger("release");
        }
        else
        {
            anim.SetTrigger("attack");
        }

        isClosed = !isClosed;
    }
}
