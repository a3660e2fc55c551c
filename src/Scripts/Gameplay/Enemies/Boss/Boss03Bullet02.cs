/*
 * A homing projectile that waits a delay, curves from a fixed start direction toward its target on
 * the horizontal plane, then keeps turning toward the target until its lifetime ends or it touches
 * a tagged collider, which deactivates it. Shot must run first, since Update and the coroutine
 * read target. finalDirection is shared: GetDirection writes it during the opening curve, and
 * Update then takes it as its starting heading.
 */
using UnityEngine;
using System.Collections;


public class Boss03Bullet02 : MonoBehaviour
{
    [SerializeField] private Vector3 startDirection;
    [SerializeField] private float offsetTimer = 2;
    [SerializeField] private float speed = 1.0f;
    [SerializeField] private float curveFactor = 3;
    [SerializeField] private float startDelay = 1;
    [SerializeField] private float lifeTime = 7;
    [SerializeField] private ParticleSystem fxTrail;

    /// <summary>
    /// Added to startDelay, so bullets fired together can leave at different times.
    /// </summary>
    public float startOffset;

    // ------------------------------------------------

    private Transform target;
    private Vector3 finalDirection, tempDirection;
    private bool follow;
    private float vanishTime;
    private Vector3 targetOffset = new Vector3(0, 0.3f, 0);

    void Update()
    {
        if (!follow)
            return;

        if (vanishTime < Time.time)
        {
            Vanish();
            return;
        }

        tempDirection = target.position + targetOffset - transform.position;
        tempDirection.y = 0;
        // Blends unit vectors by curveFactor*deltaTime (3*0.016=0.048 at 60 fps), limiting the
        // turn per frame; the blend can be shorter than one, slowing the bullet slightly while it
        // turns.
        finalDirection = Vector3.Lerp(finalDirection.normalized, tempDirection.normalized, curveFactor * Time.deltaTime);

        transform.position += finalDirection * speed * Time.deltaTime;
    }

    public void Shot(Vector3 _startDirection, float _speed, Transform _target)
    {
        startDirection = _startDirection;
        speed = _speed;
        target = _target;
        follow = false;

        StartCoroutine(InitialCurve());
        // Counted from Shot, so the delay and the curve take up part of lifeTime; it is only
        // checked once following begins.
        vanishTime = Time.time + lifeTime;

        fxTrail.Play();
    }

    void Vanish()
    {
        gameObject.SetActive(false);
        fxTrail.Stop();
        follow = false;
    }

    IEnumerator InitialCurve()
    {
        float t = 0;
        yield return new WaitForSeconds(startDelay + startOffset);


        while (t < 1)
        {
            transform.position += GetDirection(t) * speed * Time.deltaTime;
            // Scaling by offsetTimer makes the curve last offsetTimer seconds (2 by default).
            t += Time.deltaTime / offsetTimer;
            yield return null;
        }
        follow = true;

    }

    Vector3 GetDirection(float t)
    {
        finalDirection = target.position + targetOffset - transform.position;
        finalDirection.y = 0f;

        return Vector3.Lerp(startDirection.normalized, finalDirection.normalized, t);
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player") || other.CompareTag("BlackRaccoo") || other.CompareTag("WhiteRaccoo")) 
            Vanish();
    }
}
