/*
 * A plant turret that stays underground until a player-tagged collider enters its trigger sphere,
 * then emerges and turns toward where the closest target is predicted to be. Update picks the
 * target and runs the timed fire cycle, while FixedUpdate estimates that target's horizontal
 * velocity and lead point. CalculateShootCycle only sets the "shoot" animator trigger; Shoot is
 * the method that takes a bullet from a static pool shared by all plants. That pool is built by
 * the first plant in a scene and dropped on scene unload. Mushroom-kind damage knocks the plant
 * out for recoveryTime.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ShooterPlant : MonoBehaviour, IKillable
{
    [Header("•Object Configuration")]
    [SerializeField] private Transform turnableObj;
    [SerializeField] private SphereCollider triggerAreaCollider;
    [SerializeField] private Collider plantCollider;
    [SerializeField] private bool debug;

    [Header("•Bullet/Shoot")]
    [SerializeField] private Transform shootPosition;
    [SerializeField] private GameObject bulletPrefab;
    [SerializeField, Range(0, 1)] private float cyclePhase;
    [SerializeField] private LayerMask obstacleMask;   

    [Header("•Visual Effects")]
    [SerializeField] private ParticleSystem fx_earthDust;
    [SerializeField] private ParticleSystem fx_shoot;

    [SerializeField] private float recoveryTime = 6f;
    [SerializeField] private float areaRange = 9f;
    [SerializeField] private float minTargetDistance = 2f;
    /// <summary>
    /// The default curve is flat at 0.5 and never rises above it, so the plant never fires until
    /// the curve is edited.
    /// </summary>
    [SerializeField] private AnimationCurve shootCycle = new AnimationCurve(new Keyframe(0, .5f), new Keyframe(1, .5f));
    [SerializeField] private float shootSequenceDuration = 8;

    [Header("•Aim")]
    [SerializeField] private float predictionFactor = 120;
    [SerializeField] private float predictionVariation = 60;

    [Header("•Sound Effects")]
    [SerializeField, FMODUnity.EventRef] private string sfx_ouch = "";
    [SerializeField, FMODUnity.EventRef] private string sfx_earthDust = "";
    [SerializeField, FMODUnity.EventRef] private string sfx_shoot = "";


    private static List<IBullet> bullets = new List<IBullet>();
    
    private List<Collider> targets = new List<Collider>();
    private bool hasShoot;
    private Animator anim;
    private bool isHidden;
    private Coroutine hideCo;
    private bool isActive = true;
    
    private Vector3 vel;
    private Transform activeTarget;
    private Vector3 targetLastPos;
    private Vector3 targetFuturePos;
    private Vector3 refVel;
    private float smoothTime;

    private float _predVariation = 0;
    private float rdmValue;
    private float cooldown;
    private CameraShake shake;

    private static Transform bulletsFolder;

    

    void Start()
    {
        // Only the first plant to start after a load builds the pool of ten parked bullets and
        // registers the unload handler.
        if (bulletsFolder == null)
        {
            bulletsFolder = new GameObject("_Bullets").transform;
            bulletsFolder.localPosition = Vector3.zero;
            bulletsFolder.rotation = Quaternion.identity;
            bullets.Clear();

            for (int i = 0; i < 10; i++)
            {
                GameObject tempObj = Instantiate(bulletPrefab, transform.position, Quaternion.identity, bulletsFolder);
                tempObj.SetActive(true);
                IBullet tempBullet = tempObj.GetComponent<IBullet>();
                tempBullet.SetBullet(false, transform.position, Quaternion.identity);
                bullets.Add(tempBullet);
            }

            SceneManager.sceneUnloaded += OnSceneUnload;
        }
        
        anim = GetComponent<Animator>();
        shake = Camera.main.GetComponent<CameraShake>();

        // The trigger radius matches areaRange, so the distance ratio in FixedUpdate runs from 0
        // at the plant to about 1 at the trigger edge.
        triggerAreaCollider.radius = areaRange;
        bulletPrefab.SetActive(false);

        rdmValue = Random.Range(1f, 128f);

        SetPlantHidden(true);
    }

    private void OnSceneUnload(Scene current)
    {
        // Clearing the statics lets the first plant in the next scene rebuild the pool; the
        // handler removes itself, so it runs once per build.
        SceneManager.sceneUnloaded -= OnSceneUnload;
        bulletsFolder = null;
        bullets.Clear();
    }

    
    void Update()
    {
        if (!isActive)
            return;

        // Noise is mapped from 0..1 to -1..1, so with the defaults of 120 and 60 the lead factor
        // wanders between 60 and 180. It is computed before the state check, so it keeps changing
        // in other game states too.
        _predVariation = predictionFactor + (Mathf.PerlinNoise(Time.time, rdmValue) - 0.5f) * 2 * predictionVariation;

        if (Singleton<GameMaster>.main.state != _GameState.play && Singleton<GameMaster>.main.state != _GameState.secPlayer)
            return;

        // With no targets the pick is skipped, so activeTarget keeps its last value and
        // FixedUpdate goes on tracking it.
        if (targets.Count <= 0)
            return;

        FindClosestTarget();
        if (!isHidden)
            CalculateShootCycle();
    }

    public void FixedUpdate()
    {
        if (activeTarget == null)
            return;

        // Displacement since the last step, divided by the step time, gives the target's velocity;
        // the vertical part is dropped, so only horizontal motion is led.
        vel = (activeTarget.position - targetLastPos) / Time.deltaTime;
        vel.y = 0;

        float distance = (activeTarget.position - transform.position).sqrMagnitude;
        distance /= areaRange * areaRange;

        // The lead grows with distance. A target halfway out (4.5 of 9) gives a ratio of 0.25;
        // with a factor of 120 and a 0.02 s step the lead is 0.6 s, so a target moving at 5
        // units/s is aimed 3 units ahead.
        targetFuturePos = activeTarget.position + vel * (distance * _predVariation * Time.deltaTime);
        targetLastPos = activeTarget.position;
    }

    void FindClosestTarget()
    {
        float closestDist = Mathf.Infinity;
        Vector3 direction = Vector3.zero;
        
        activeTarget = null;
        float minDistance = minTargetDistance * minTargetDistance;
        
        for (int i = 0; i < targets.Count; i++)
        {
            direction = targets[i].transform.position - transform.position;
            if (direction.sqrMagnitude < closestDist)
            {
                closestDist = direction.sqrMagnitude;
                activeTarget = targets[i].transform;
            }
        }

        direction = targetFuturePos - transform.position;
        direction.Normalize();

        if (!isHidden)
        {
            if (closestDist < minDistance)
            {
                // When the target is too close, the plant ducks and its head is levelled to yaw
                // only before returning.
                SetPlantHidden(true);

                Vector3 forward = turnableObj.forward;
                forward.y = 0;
                turnableObj.rotation = Quaternion.LookRotation(forward);

                return;
            }

            Quaternion rot = Quaternion.LookRotation(direction);
            turnableObj.rotation = Quaternion.Lerp(turnableObj.rotation, rot, Time.deltaTime * 10);
        }

        // The +8 is added to a squared distance. With minTargetDistance 2, the plant hides inside
        // 2 units but re-emerges only beyond sqrt(12), about 3.46, which leaves a gap between the
        // two thresholds.
        if (isHidden && closestDist > minDistance + 8)
        {
            SetPlantHidden(false);
            return;
        }
    }

    void CalculateShootCycle()
    {
        if (cooldown > Time.time)
            return;

        // This is the fraction of the current cycle: with duration 8, phase 0.25 and time 10, 10/8
        // + 0.25 = 1.5, which gives 0.5.
        float t = ((Time.time / shootSequenceDuration) + cyclePhase) % 1;
        
        t = shootCycle.Evaluate(t);

        // The curve rising past 0.5 fires once, and hasShoot stays set until the curve falls back
        // below 0.5. If the line of fire is blocked, that cycle's shot is skipped rather than
        // retried.
        if (!hasShoot && t > .5f)
        {
            hasShoot = true;

            if (CanFire())
                anim.SetTrigger("shoot");
            else return;
        }

        if (hasShoot && t < .5f)
        {
            hasShoot = false;
        }
    }
    void Shoot()
    {
        IBullet myBullet = GetNextBullet();
        if (myBullet == null)
            return;

        myBullet.SetBullet(true, shootPosition.position, shootPosition.rotation);

        if (fx_shoot != null)
            fx_shoot.Play();

        FMODUnity.RuntimeManager.PlayOneShot(sfx_shoot, transform.position);
    }

    void Dust()
    {
        fx_earthDust.Play();
        shake.SmallShake(transform);

        FMODUnity.RuntimeManager.PlayOneShot(sfx_earthDust, transform.position);
    }


    private bool CanFire()
    {
        if (activeTarget == null)
            return false;

        Vector3 dir = activeTarget.position - shootPosition.position;
        // The ray starts one unit behind the muzzle along its forward and runs the
        // muzzle-to-target length; any hit on obstacleMask blocks the shot.
        return !Physics.Raycast(shootPosition.position - shootPosition.forward, dir, dir.magnitude, obstacleMask);
    }

    IBullet GetNextBullet()
    {
        // A linear scan looks for a bullet that is neither flying nor exploding; when all are
        // busy, the shared pool grows by one.
        for (int i = 0; i < bullets.Count; i++)
        {
            if (!bullets[i].IsActive())
                return bullets[i];
        }

        GameObject newObj = Instantiate(bulletPrefab, transform.position, Quaternion.identity, bulletsFolder);
        newObj.SetActive(true);
        IBullet newBullet = newObj.GetComponent<IBullet>();
        newBullet.SetBullet(false, transform.position, Quaternion.identity);
        bullets.Add(newBullet);

        return newBullet;
    }

    void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player") && !other.CompareTag("SecPlayer") && !other.CompareTag("WhiteRaccoo") && !other.CompareTag("BlackRaccoo"))
            return;

        if (!targets.Contains(other))
            targets.Add(other);

        if (hideCo != null)
            StopCoroutine(hideCo);
    }

    void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag("Player") && !other.CompareTag("SecPlayer") && !other.CompareTag("WhiteRaccoo") && !other.CompareTag("BlackRaccoo"))
            return;

        if (targets.Contains(other))
            targets.Remove(other);

        // When the last target leaves, the plant hides after 2.5 s unless a target re-enters
        // first, which stops the coroutine.
        if (!isHidden && targets.Count == 0)
        {
            if (hideCo != null)
                StopCoroutine(hideCo);

            hideCo = StartCoroutine(DelayedHide());
        }
    }

    System.Collections.IEnumerator DelayedHide()
    {
        yield return new WaitForSeconds(2.5f);
        SetPlantHidden(true);
    }

    public void ApplyDamage(int damage, Vector3 damageDir, ObjectKind kind)
    {
        // Only mushroom-kind damage counts, which is the kind StraightBullet.ExplodeBullet passes
        // to every IKillable in its blast.
        if (!isActive || kind != ObjectKind.mushroom)
            return;

        isActive = false;
        // isHidden is set directly rather than through SetPlantHidden, so the die animation plays
        // instead of hide; after recovery, the plant re-emerges through the normal distance check
        // in FindClosestTarget.
        isHidden = true;
        plantCollider.enabled = false;

        anim.ResetTrigger("shoot");
        anim.SetTrigger("die");

        FMODUnity.RuntimeManager.PlayOneShot(sfx_ouch, transform.position);

        StartCoroutine(RecoveryFromDamage());
    }

    void SetPlantHidden(bool value)
    {
        isHidden = value;

        // Clears a queued shot so it cannot play after hiding; the body collider is on only while
        // the plant is out.
        anim.ResetTrigger("shoot");
        anim.SetTrigger(value ? "hide" : "spawn");
        plantCollider.enabled = !value;

        if (!value)
            cooldown = Time.time + 1.5f;

        if (!value)
            Dust();
    }

    System.Collections.IEnumerator RecoveryFromDamage()
    {
        yield return new WaitForSeconds(recoveryTime);
        cooldown = Time.time + 1.5f;
        isActive = true;
    }



    void OnDrawGizmos()
    {
        if (!debug)
            return;

        var color = Color.red;
        color.a = .7f;

        Gizmos.color = color;
        Gizmos.DrawSphere(targetFuturePos, .25f);
    }
}
