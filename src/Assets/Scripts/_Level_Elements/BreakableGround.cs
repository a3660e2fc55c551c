/*
 * Models ground that breaks after several presses and comes back on checkpoint reload. Press
 * counts hits down, shaking the camera and playing hit particles until the final hit starts Move.
 * Move sinks the art object along moveCurve under an endless camera shake, then hides it and fires
 * onDestroyEvent. When CheckForActives fires while the ground is still intact, Restore is
 * subscribed to the temporary reload event. Restore stops any sinking and resets position,
 * visibility and the hit count.
 */
using UnityEngine;

public class BreakableGround : MonoBehaviour, IPressable, IRestorable
{
    /// <summary>
    /// Presses needed to break it; hits is decremented before the test, so 3 gives two shaking hits
    /// and the break on the third.
    /// </summary>
    [SerializeField] private int hits = 3;

    [SerializeField] private Transform artObject;
    [SerializeField] private AnimationCurve moveCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(0.5f, 0.75f), new Keyframe(1f, 0f));
    [SerializeField] private float moveDuration = 1f;
    [SerializeField] private float moveOffset = 2f;
    [SerializeField] private Shake endlessShake;

    [SerializeField] private UnityEngine.Events.UnityEvent onDestroyEvent;
    [SerializeField] private UnityEngine.Events.UnityEvent onRestoreEvent;

    [SerializeField] private ParticleSystem fxHitParticles;
    [SerializeField] private ParticleSystem fxBreakParticles;

    private bool isBroken;
    private int startHits;

    private void Start()
    {
        if (artObject == null)
        {
            Debug.LogError("No ArtObject assigned");
            enabled = false;
            return;
        }

        // The starting count is kept so Restore can reset it.
        startHits = hits;
        CheckpointManager.main.CheckForActives += CheckStatus;
    }

    private void OnDestroy()
    {
        CheckpointManager.main.CheckForActives -= CheckStatus;
    }
    /// <summary>
    /// Returns false on every path.
    /// </summary>
    public bool Press(IKillable attackOwner)
    {
        if (isBroken) return false;

        // shake
        if (--hits > 0)
        {
            Singleton<CameraShake>.main.LargeShake(transform);
            fxHitParticles.Play();
            return false;
        }

        // Set before the coroutine starts, so presses during the sink are ignored.
        isBroken = true;

        StartCoroutine(Move());

        return false;
    }

    private System.Collections.IEnumerator Move()
    {
        // Waits one frame before sampling the start position.
        yield return null;

        Vector3 p1 = artObject.position;
        Vector3 p2 = p1 + Vector3.down * moveOffset;

        float t = 0f;

        // effects
        Singleton<CameraShake>.main.StartEndlessShake(endlessShake);
        fxBreakParticles.Play();

        while (t < 1f)
        {
            // The default curve runs from 1 to 0, so the art jumps to moveOffset below p1 and then
            // moves back toward p1.
            artObject.position = Vector3.Lerp(p1, p2, moveCurve.Evaluate(t));

            t += Time.deltaTime / moveDuration;

            yield return null;
        }

        Singleton<CameraShake>.main.StopEndlessShake();

        artObject.gameObject.SetActive(false);

        onDestroyEvent.Invoke();
    }

    private void CheckStatus()
    {
        // Broken ground does not register Restore, so it stays broken on that reload.
        if (isBroken) return;

        // Each call while intact adds another subscription to OnReload_Temporary.
        CheckpointManager.main.OnReload_Temporary += Restore;
    }
    public void Restore()
    {
        StopAllCoroutines();
        Singleton<CameraShake>.main.StopEndlessShake();
        // Puts the art at its parent's origin rather than at the p1 sampled in Move.
        artObject.localPosition = Vector3.zero;
        artObject.gameObject.SetActive(true);
        isBroken = false;
        hits = startHits;
    }
}
