/*
 * A grabbable crystal that becomes activated when grabbed if the save data has the bracelet flag;
 * activation shows an extra object and plays effects and a sound. An explosion always plays its
 * effects and may schedule a Reborn, but only an activated crystal then spawns a white or black
 * clone slightly offset along the flattened hit direction. Reborn clears activation and puts the
 * crystal back at its start point as a grabbable physics object.
 */
using UnityEngine;

public class GrabbableCrystal : GrabbableObject
{
    [SerializeField, FMODUnity.EventRef]
    private string sfx_activation = "";

    [SerializeField]
    private GameObject activateObject = default;
    [SerializeField]
    private ParticleSystem fx_activation = default;
    [SerializeField]
    private bool isActivated = false;

    /// <summary>
    /// Passing false only hides the activation object; effects and sound play on activation alone.
    /// </summary>
    private void SetActivated(bool value)
    {
        isActivated = value;
        activateObject.SetActive(value);

        //Fx
        if (value == true)
        {
            if (fx_activation != null)
            {
                fx_activation.Play();
            }
            FMODUnity.RuntimeManager.PlayOneShot(sfx_activation, this.transform.position);
        }
    }

    public override void Grab(Transform anchor)
    {
        StopAllCoroutines();

        if (isActivated == false)
        {
            // Without the bracelet bit the crystal stays inactive, and its later explosion spawns
            // no clone.
            if ((GameMaster.main.LocalGameData.gamebools_01 & (uint)GameBools01.bracelet) != 0u)
            {
                SetActivated(true);
            }
        }

        // Kinematic with collisions off, so the crystal follows the anchor without physics pushing
        // it away.
        rb.detectCollisions = false;
        rb.isKinematic = true;
        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;

        this.transform.SetParent(anchor);
        this.transform.localPosition = Vector3.zero;

        if (alignPlayerForward)
        {
            this.transform.rotation = anchor.rotation;
        }

        grab = true;

        contextButton.Deactivate();

        onGrabEvent.Invoke();
    }

    protected override void Explode(Vector3 dir)
    {
        StopAllCoroutines();

        rb.detectCollisions = false;
        rb.isKinematic = true;
        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;

        onDestroyEvent.Invoke();

        fxParticle.transform.rotation = Quaternion.LookRotation(dir);
        fxParticle.Play();

        FMODUnity.RuntimeManager.PlayOneShot(sfx_Explode, this.transform.position);

        // The isInRebornTime flag stops a second Reborn from being queued while one is already
        // pending.
        if (canReborn == true && isInRebornTime == false)
        {
            Invoke("Reborn", rebornTime);
            isInRebornTime = true;
        }

        if (isActivated == false)
        {
            return;
        }

        // The direction is flattened and shortened: (0, 2, 4) becomes (0, 0, 1), so the clone
        // appears one unit from the crystal at the same height.
        dir.y = 0f;
        dir *= 0.25f;

        Debug.DrawRay(this.transform.position + dir, Vector3.up, Color.magenta, 10f);

        //CLONES
        if (kind == ObjectKind.crystalWhite)
        {
            RaccooCloneMaster.OnActivateWhiteClone(this.transform.position + dir, value);
        }
        else if (kind == ObjectKind.crystalBlack)
        {
            RaccooCloneMaster.OnActivateBlackClone(this.transform.position + dir, value);
        }
    }

    public override void Reborn()
    {
        if (!this.gameObject.activeInHierarchy)
        {
            return;
        }

        // Deactivating here means the crystal has to be grabbed again with the bracelet before its
        // next explosion can make a clone.
        SetActivated(false);

        this.transform.rotation = Quaternion.identity;
        this.transform.position = startPoint;

        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;

        rb.detectCollisions = true;
        rb.isKinematic = false;

        onRespawnEvent.Invoke();

        StartCoroutine(TurnInKinect(0.2f));

        isInRebornTime = false;
        isAvailable = true; //make it grabbable again
    }
}
