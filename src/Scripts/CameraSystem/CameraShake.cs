/*
 * Shakes this object's local position with Perlin noise, either as a one-off burst scaled by
 * distance to the player or as an endless shake. Bursts and endless shakes share one coroutine
 * slot. A burst replaces the running shake and restarts the stored endless shake when it ends.
 * Start looks up the player transform by tag, and bursts measure their distance from it.
 */
using UnityEngine;

/// <summary>
/// Settings for one shake: burst duration in seconds, noise amplitude and noise speed.
/// </summary>
[System.Serializable]
public class Shake
{
    public float duration;
    public float amplitude;
    public float speed;
}
public class CameraShake : Singleton<CameraShake>
{
    [SerializeField] private float maxDistance = 12f;
    [SerializeField] private AnimationCurve distanceInfluence;

    [SerializeField] private Shake smallShake;
    [SerializeField] private Shake mediumShake;
    [SerializeField] private Shake largeShake;

    private bool isShaking;
    private Transform player;
    private float lastDistance;
    private Coroutine co;
    private Shake endlessShake;

    private void Awake()
    {
        main = this;
    }
    private void Start()
    {
        player = GameObject.FindGameObjectWithTag("Player").transform;
    }

    private void ShakeCommand(Shake shake, Transform owner)
    {
        float distance = Vector3.Distance(player.position, owner.position);
        // While a shake runs, a source farther away than the current one is ignored, so the nearer
        // source wins. Anything beyond maxDistance is always ignored.
        if (isShaking && distance > lastDistance) return;
        if (distance > maxDistance) return;

        if (co != null) StopCoroutine(co);
        lastDistance = distance;
        co = StartCoroutine(ShakeAction(shake, distance));
    }

    public void SmallShake(Transform owner)
    {
        ShakeCommand(smallShake, owner);
    }

    public void MediumShake(Transform owner)
    {
        ShakeCommand(mediumShake, owner);
    }

    public void LargeShake(Transform owner)
    {
        ShakeCommand(largeShake, owner);
    }
    public void StartEndlessShake(Shake shake)
    {
        if (co != null) StopCoroutine(co);
        isShaking = true;
        endlessShake = shake;
        co = StartCoroutine(EndlessShake(shake));
    }
    public void StartEndlessShake()
    {
        if (co != null) StopCoroutine(co);
        isShaking = true;
        endlessShake = mediumShake;
        co = StartCoroutine(EndlessShake(mediumShake));
    }
    public void StopEndlessShake()
    {
        isShaking = false;
        endlessShake = null;
    }

    private System.Collections.IEnumerator ShakeAction(Shake shake, float distance)
    {
        isShaking = true;
        // The curve is sampled at distance / maxDistance, which lies between 0 and 1 here. For
        // example, 6 units with maxDistance 12 samples 0.5, and that value is scaled by the
        // shake's amplitude.
        float influence = distanceInfluence.Evaluate(distance / maxDistance) * shake.amplitude;

        float t = 0;

        Vector3 tempV3 = Vector3.zero;
        while (t < 1f)
        {
            float increaseX = Mathf.PerlinNoise(Time.time * shake.speed,0f) - .5f;
            float increaseY = Mathf.PerlinNoise(Time.time * shake.speed,1f) - .5f;

            tempV3.x = increaseX * influence;
            tempV3.y = increaseY * influence;

            // The offset is written as the whole local position, so the rest position is taken as
            // zero, and the position returns to zero afterwards.
            transform.localPosition = tempV3;
            t += Time.deltaTime / shake.duration;
            yield return null;
        }

        transform.localPosition = Vector3.zero;

        isShaking = false;
        // An endless shake that was requested before or during the burst is restarted here.
        if (endlessShake != null) StartEndlessShake(endlessShake);
    }

    private System.Collections.IEnumerator EndlessShake(Shake shake)
    {
        Vector3 initPos = transform.localPosition;
        // Runs until StopEndlessShake clears isShaking, then returns to the position the shake
        // started from.
        while (isShaking)
        {
            float increaseX = Mathf.PerlinNoise(Time.time * shake.speed, 0f) - .5f;
            float increaseY = Mathf.PerlinNoise(Time.time * shake.speed, 1f) - .5f;

            Vector3 tempV3 = transform.localPosition;
            tempV3.x = initPos.x +(increaseX * shake.amplitude);
            tempV3.y = initPos.y + (increaseY * shake.amplitude);

            transform.localPosition = tempV3;

            yield return null;
        }

        transform.localPosition = initPos;
    }
}
