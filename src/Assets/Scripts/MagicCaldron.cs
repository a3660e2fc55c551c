/*
 * Runs a cauldron puzzle. Fruit dropped into it plays a cooking sequence, and a fruit whose kind
 * matches activateWith solves it. OnTriggerEnter records each fruit and, for kinds in
 * interactWith, starts the Interact coroutine and saves the cooked-fruit bit. The coroutine ends
 * either in an error path or in the solve path, and the solve path hands off to a zoom camera that
 * fires onSolveEvent. At checkpoints Restore is registered only while the cauldron is unsolved;
 * Restore then restores every recorded fruit and re-arms the puzzle.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using UnityEngine.Events;

public class MagicCaldron : MonoBehaviour, IInteractable, IRestorable
{
    [SerializeField]
    private FruitColorSet colorSet;

    [SerializeField]
    private CameraPoint cameraInteract;
    [SerializeField]
    private CameraPoint cameraZoom;

    [EnumFlag("•Interact With")]
    public ObjectKind interactWith;
    [EnumFlag("•Activate With")]
    public ObjectKind activateWith;

    [Header("•Particles")]
    [SerializeField]
    private ParticleSystem fxPuffParticle;
    [SerializeField]
    private ParticleSystem fxPuffDissolveParticle;
    [SerializeField]
    private ParticleSystem fxBubbles;
    [SerializeField]
    private ParticleSystem fxBoil;
    [SerializeField]
    private GameObject circleSmoke;

    [Header("•Sound Effects")]
    [EventRef]
    [SerializeField]
    private string sfx_Puff = "";
    [EventRef]
    [SerializeField]
    private string sfx_Drop = "";
    [EventRef]
    [SerializeField]
    private string sfx_Solve = "";
    [EventRef]
    [SerializeField]
    private string sfx_Error = "";

    [Header("•Events")]
    [SerializeField]
    private UnityEvent onSolveEvent;
    [SerializeField]
    private UnityEvent onRestoreEvent;

    private bool isOn = false;
    public List<GameObject> objectsInside = new List<GameObject>();

    private Animator anim;

    // Start is called before the first frame update
    void Start()
    {
        // The smoke ring and the dissolve particles take the colour of the fruit that activates
        // the cauldron.
        circleSmoke.GetComponent<Renderer>().material.color = colorSet.GetFruitColor(activateWith);
        var main = fxPuffDissolveParticle.main;
        main.startColor = colorSet.GetFruitColor(activateWith);

        CheckpointManager.main.CheckForActives += CheckStatus;

        anim = GetComponent<Animator>();
    }

    private void OnDestroy()
    {
        CheckpointManager.main.CheckForActives -= CheckStatus;
    }

    void CheckStatus()
    {
        if (!isOn)
            CheckpointManager.main.OnReload_Temporary += Restore;
    }

    void OnTriggerEnter(Collider other)
    {
         if (!other.CompareTag("Fruits")) return;
        // Every object tagged Fruits is recorded, even one that cannot be grabbed or cooked, so
        // Restore later reaches it.
        objectsInside.Add(other.gameObject);

        IGrabbable g = other.GetComponent<IGrabbable>();
        if (g == null) return;
        ObjectKind kind = g.GetKind();

        if((interactWith & kind) > 0)
        {
            StartCoroutine(Interact(g));

            // fruitsCooked is a bit mask of ObjectKind values. Counting its set bits gives how
            // many different fruit kinds have been cooked.
            GameMaster.main.LocalGameData.fruitsCooked |= (uint)kind;
            GameMaster.main.SaveGameData();
            int number = Utils.BitCount(GameMaster.main.LocalGameData.fruitsCooked);
            Debug.Log("TODO: setup total possible number. Actual: " + number);

            //***** ACHIEVEMENTS INJECTION
            if (SteamAchievementsManager.main != null)
            {
                SteamAchievementsManager.main.IncrementStatValue(SteamStats_APIname.stat_cookTimes, 1);
            }
            //***** ACHIEVEMENTS INJECTION
        }
    }

    void FinishMove()
    {
        fxBubbles.Play();

        GameMaster.main.StaticPlayer = false;
        cameraInteract.EndShot(false);
    }

    void SolveFeedback()
    {
        onSolveEvent.Invoke();
    }

    /// <summary>
    /// Sequence: the fruit vanishes and the cauldron boils, then 0.55 s later a puff takes the
    /// fruit's colour, and after another 0.6 s the outcome is decided. FinishMove ends the cutscene
    /// in both branches.
    /// </summary>
    public IEnumerator Interact(IGrabbable g)
    {
        GameMaster.main.state = _GameState.cutscene;

        g.Vanish();
        ContextControl.main.Remove(ActionTag.toGrab, inButton.XButton);
        RuntimeManager.PlayOneShot(sfx_Drop);
        anim.SetTrigger("play");
        fxBubbles.Stop();
        fxBoil.Play();
        yield return new WaitForSeconds(0.55f);

        var main = fxPuffParticle.main;
        main.startColor = colorSet.GetFruitColor(g.GetKind());
        fxPuffParticle.Play();
        RuntimeManager.PlayOneShot(sfx_Puff);
        yield return new WaitForSeconds(0.6f);
        
        // A wrong fruit plays the error sound. Once the cauldron is already solved, any fruit just
        // gets the silent 1.5 s pause.
        if (isOn || (g.GetKind() & activateWith) == 0)
        {
            if(!isOn)
            RuntimeManager.PlayOneShot(sfx_Error);
            yield return new WaitForSeconds(1.5f);
            FinishMove();
            yield break;
        }

        isOn = true;

        circleSmoke.SetActive(false);
        fxPuffDissolveParticle.Play();
        RuntimeManager.PlayOneShot(sfx_Solve);

        FinishMove();
        // onSolveEvent fires as the callback of the zoom shot, not right away.
        cameraZoom.StartShot(SolveFeedback);
    }

    public void StartInteraction()
    {
        GameMaster.main.state = _GameState.cutscene;
        cameraInteract.StartShot();
    }

    public void Interact()
    {
    }

    public void Restore()
    {
        foreach(GameObject g in objectsInside)
        {
            IRestorable restorable = g.GetComponent<IRestorable>();
            if (restorable != null)
                restorable.Restore();
        }

        circleSmoke.SetActive(true);
        onRestoreEvent.Invoke();
        isOn = false;
    }

    /// <summary>
    /// This marks the cauldron solved and removes Restore from the reload list, so a reload leaves
    /// it solved.
    /// </summary>
    public void SetCauldronInactive()
    {
        circleSmoke.SetActive(false);
        isOn = true;

        CheckpointManager.main.OnReload_Temporary -= Restore;
    }
}
