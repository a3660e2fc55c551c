/*
 * An Enemy01 variant that attacks by firing arrows from a pool shared by all archers in the scene.
 * The first archer to start builds the pool under one holder object and registers a scene-unload
 * handler, which clears the pool so the next scene builds a fresh one. FixedUpdate records how far
 * the target moved in each physics step. ShootArrow aims ahead along that motion, then computes
 * the launch speed that puts a ballistic arc through the aim point at the set launch angle.
 */
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine;

public class EnemyArcher : Enemy01
{
    #region Variables

    /* All public and serialized fields */

    [Header("•Projectile")]
    [SerializeField]
    private GameObject projectilePrefab = null;
    [SerializeField]
    private Transform shootPoint = null;
    [SerializeField]
    private int poolQuant = 15;
    [SerializeField]
    private float shootAngle = 30;
    [SerializeField]
    private Vector2 prediction = new Vector2(2, 3);
    [Header("•Attack FX")]
    [SerializeField]
    private ParticleSystem fx_Attack = null;
    [FMODUnity.EventRef, SerializeField] private string sfx_shot = "";
    /* Private and internal fields */
    private static List<Arrow> arrows = new List<Arrow>();
    private Vector3 targetDirection = Vector3.zero;
    private Vector3 targetLastPos = Vector3.zero;
    private static Transform arrowsHolder = null;

    #endregion

    #region Implements
    
    public override void Start ()
    {
        base.Start();
        
        if(arrowsHolder == null)
        {
            arrowsHolder = new GameObject("_ArrowsHolder").transform;
            arrowsHolder.localPosition = Vector3.zero;
            arrowsHolder.rotation = Quaternion.identity;
            
            arrows.Clear();
            for (int i = 0; i < poolQuant; i++)
            {
                GameObject arrow = Instantiate(projectilePrefab, arrowsHolder);
                
                Arrow arrowScript = arrow.GetComponent<Arrow>();
                arrowScript.transform.localPosition = Vector3.zero;
                arrowScript.gameObject.SetActive(false);
                
                arrows.Add(arrowScript);
            }
            
            SceneManager.sceneUnloaded += OnSceneUnload;
        }
    }

    private void OnSceneUnload (Scene current)
    {
        // Unsubscribing here lets the first archer of the next scene subscribe again without
        // stacking handlers.
        SceneManager.sceneUnloaded -= OnSceneUnload;
        arrowsHolder = null;
        arrows.Clear();
    }

    private void AttackFx ()
    {
        if(fx_Attack != null)
        {
            fx_Attack.Play();
        }
    }

    protected override void Attack ()
    {
        ShootArrow();
    }

    protected override void FixedUpdate ()
    {
        if(activeTarget == null) return;
        // The target's displacement per physics step; only its direction is used to lead the shot.
        targetDirection = activeTarget.position - targetLastPos;
        targetLastPos = activeTarget.position;
    }

    private void ShootArrow ()
    {
        Arrow arrow = GetArrow();
        if(arrow == null || activeTarget == null) return;

        // Aims half a unit above the target's pivot, then leads along its last movement by a
        // distance from the prediction range, scaled by the chase pattern's distance factor.
        Vector3 targetPosition = activeTarget.position + Vector3.up * 0.5f;
        targetPosition += targetDirection.normalized * (Utils.GetRandomInXYRange(prediction) * chasePattern.GetDistanceFactor());

        Vector3 xzVector = targetPosition - shootPoint.position;
        // Tangent of the launch angle, which is shootAngle plus the elevation of the line to the
        // target, so the arrow leaves shootAngle degrees above that line. On flat ground 30
        // degrees gives tan 30 ≈ 0.577.
        float projectedAngle = Mathf.Tan((shootAngle * Mathf.Deg2Rad) + Mathf.Asin(xzVector.normalized.y));
        
        xzVector.y = 0;

        float gravity = Physics.gravity.y;
        float xz = (targetPosition - shootPoint.position).magnitude;
        float target_y = targetPosition.y - shootPoint.position.y;
        // Solves y = x·tanθ + g·x²/(2v²) for v, where v is the horizontal speed and vEy the
        // vertical one. Gravity is negative, so the root is real when the target lies below the
        // line at the launch angle.
        float velocity = Mathf.Sqrt((gravity * xz * xz) / (2 * (target_y - xz * projectedAngle)));

        float vEy = projectedAngle * velocity;

        Vector3 localShootVector = new Vector3(0, vEy, velocity);
        // Turns the local (up, forward) launch vector to face the target horizontally.
        Vector3 worldShootVector = Quaternion.LookRotation(xzVector) * localShootVector;

        arrow.SpawnAtAndSetForce(shootPoint.position, Quaternion.LookRotation(worldShootVector.normalized), worldShootVector.magnitude);
        FMODUnity.RuntimeManager.PlayOneShot(sfx_shot, transform.position);
    }

    #endregion

    #region Internal Methods
    
    //pegando uma flecha do pool que ainda esta disponivel caso ele exista
    private Arrow GetArrow ()
    {
        // Returns the first inactive arrow, or null when every arrow is active; ShootArrow then
        // skips the shot.
        for (int i = 0; i < arrows.Count; i++)
        {
            if(!arrows[i].gameObject.activeInHierarchy)
            {
                return arrows[i];
            }
        }

        Debug.Log("[EnemyArcher] No Arrows available");
        return null;
    }
    #endregion
}
