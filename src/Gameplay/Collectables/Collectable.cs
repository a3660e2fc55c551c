/*
 * Marks a pickup as collected in the shared GameData bitfields and plays either a first-time or a
 * repeat reward. Initialize reads the saved bit for this item's kind into collectedBefore. It then
 * sets up the visible, ghost and VFX objects to match and subscribes to the checkpoint manager. A
 * player trigger or RemoteCollect runs Collect, which hides the item after a delay and then either
 * calls OldCollectableAction or sets the bit, saves and calls NewCollectableAction. Subclasses
 * fill those hooks and InitialState, and Restore, armed through CheckState, puts an item collected
 * after the last checkpoint check back in the scene.
 */
using UnityEngine;

public class Collectable : MonoBehaviour, IRestorable
{
    [Header("Collectable Global Configuration")]
    [SerializeField] protected m_kind kind;
    [SerializeField] protected int miniatureIndex;
    [SerializeField] protected GameObject collectObj;
    [SerializeField] protected GameObject ghostObj;
    [SerializeField] private float hideDelay = 2f;

    [Header("VFXs")]
    [SerializeField] protected GameObject vfxNewCollectPrefab;
    [SerializeField] protected GameObject vfxOldCollectPrefab;

    // Auxiliaries
    protected uint myID;
    /// <summary>
    /// True once the saved data holds this item's bit; it selects ghost versus normal visuals, old
    /// versus new VFX, and which reward hook Collect runs.
    /// </summary>
    protected bool collectedBefore = false;
    protected bool isCollected = false;
    protected bool playerShowsMiniature = true;
    protected ParticleSystem vfxParticles;
    protected Animator anim;
    /// <summary>
    /// Blocks repeated trigger collection until Restore clears it.
    /// </summary>
    private bool _triggered = false;
    protected bool isInitialized = false;

    protected enum m_kind
    {
        chessTile_white,
        chessTile_black,
        chessPiece,
        breathOrb,
        diaryPage,
        skin,
        table,
        coinspile,
        saci,
        bracelet,
        other
    }

    protected void Initialize()
    {
        GameData gameData = Singleton<GameMaster>.main.LocalGameData;
        // Any exception while reading the saved fields is caught and logged, leaving
        // collectedBefore as it was, false for a fresh item.
        try
        {
            // Each kind tests its own bitfield against myID, e.g. tiles_w 0b101 with myID 0b100
            // gives collectedBefore true; table and bracelet test a fixed GameBools01 flag
            // instead, and other tests nothing.
            switch (kind)
            {
                case m_kind.chessTile_white: collectedBefore = (gameData.tiles_w & myID) > 0; break;
                case m_kind.chessTile_black: collectedBefore = (gameData.tiles_b & myID) > 0; break;
                case m_kind.chessPiece: collectedBefore = (gameData.pieces & myID) > 0; break;
                case m_kind.breathOrb: collectedBefore = (gameData.brOrb & myID) > 0; break;
                case m_kind.diaryPage: collectedBefore = (gameData.drPag & myID) > 0; break;
                case m_kind.skin: collectedBefore = (gameData.skins & myID) > 0; break;
                case m_kind.table: collectedBefore = (gameData.gamebools_01 & (uint)GameBools01.table) > 0; break;
                case m_kind.coinspile: collectedBefore = (gameData.piles & myID) > 0; break;
                case m_kind.saci: collectedBefore = (gameData.gnomes & myID) > 0; break;
                case m_kind.bracelet: collectedBefore = (gameData.gamebools_01 & (uint)GameBools01.bracelet) > 0; break;
            }
        }
        catch { Debug.Log("No loaded data to check"); }

        anim = GetComponent<Animator>();
        SetupGameObjectsAndFX();
        InitialState(collectedBefore);
        // Each initialized item hooks CheckState so the checkpoint manager can arm its reset;
        // OnDestroy removes the hook.
        CheckpointManager.main.CheckForActives += CheckState;
        isInitialized = true;
    }

    private void OnDestroy()
    {
        CheckpointManager.main.CheckForActives -= CheckState;
    }

    protected void SetupGameObjectsAndFX()
    {
        // Visible and ghost objects are opposites; the previous particle object is destroyed first
        // so repeated calls from Restore do not pile up VFX instances.
        collectObj.SetActive(!collectedBefore);
        if (ghostObj != null) ghostObj.SetActive(collectedBefore);
        if (vfxParticles != null) Destroy(vfxParticles.gameObject);
        vfxParticles = (collectedBefore ? Instantiate(vfxOldCollectPrefab, transform) : Instantiate(vfxNewCollectPrefab, transform)).GetComponent<ParticleSystem>();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (_triggered) return;
        
        // Raccoon-tagged colliders take one point of counter-attack damage and leave the item in
        // place without setting _triggered.
        if (other.CompareTag("BlackRaccoo") || other.CompareTag("WhiteRaccoo")) 
        {
            other.GetComponent<IKillable>().ApplyDamage(1, Vector3.up, ObjectKind.counterAttack);
            return;
        }
        
        if (!other.CompareTag("Player") && !other.CompareTag("PlayerCollider")) return;
        // Set before Collect so a second player collider touching in the same contact cannot
        // collect twice.
        _triggered = true;
        Collect();
    }

    /// <summary>
    /// Collects without a trigger; Collect runs Initialize first if Start has not yet done so.
    /// </summary>
    public void RemoteCollect() => Collect();

    protected virtual void Collect()
    {
        if (!isInitialized) Initialize();

        isCollected = true;

        // Turning the collider off stops further triggers; HideObjects is invoked by name, so
        // renaming it breaks the delayed hide.
        GetComponent<Collider>().enabled = false;
        Invoke("HideObjects", hideDelay);
        if (vfxParticles != null) vfxParticles.Play();
        anim.SetTrigger("vanish");

        // A repeat pickup only gets the old reward and writes nothing to saved data.
        if (collectedBefore)
        {
            OldCollectableAction();
            return;
        }

        // First pickup: OR in this item's bit, save, start the miniature prize move, then run the
        // subclass hook.
        GameData gameData = Singleton<GameMaster>.main.LocalGameData;
        switch(kind)
        {
            case m_kind.chessTile_white: gameData.tiles_w |= myID; break;
            case m_kind.chessTile_black: gameData.tiles_b |= myID; break;
            case m_kind.chessPiece: gameData.pieces |= myID; break;
            case m_kind.diaryPage: gameData.drPag |= myID; break;
            case m_kind.breathOrb: gameData.brOrb |= myID; break;
            case m_kind.skin: gameData.skins |= myID; break;
            case m_kind.table: gameData.gamebools_01 |= (uint)GameBools01.table; break;
            case m_kind.coinspile: gameData.piles |= myID; break;
            case m_kind.saci: gameData.gnomes |= myID; break;
            case m_kind.bracelet: gameData.gamebools_01 |= (uint)GameBools01.bracelet; break;
        }
        Singleton<GameMaster>.main.SaveGameData();
        if (playerShowsMiniature) Singleton<GameMaster>.main.player.PreparePrizeMove(miniatureIndex, transform.position);

        NewCollectableAction();
        // Set last, so a later Restore shows the item as already collected, in ghost form with the
        // old VFX.
        collectedBefore = true;
    }

    private void HideObjects()
    {
        collectObj.SetActive(false);
        if (ghostObj != null) ghostObj.SetActive(false);
    }

    public virtual void InitialState(bool _collected) { }
    public virtual void NewCollectableAction() { }
    public virtual void OldCollectableAction() { }

    /// <summary>
    /// Runs when the checkpoint manager asks for actives: an item not yet collected at that moment
    /// registers Restore on the temporary reload event, so a later collection can be undone by a
    /// reload.
    /// </summary>
    private void CheckState()
    {
        if (! isCollected) CheckpointManager.main.OnReload_Temporary += Restore;
    }

    /// <summary>
    /// Cancels a pending hide, re-enables the collider and trigger, and rebinds the Animator to
    /// reset the vanish animation; saved data is not touched.
    /// </summary>
    public void Restore()
    {
        CancelInvoke("HideObjects");
        isCollected = false;
        SetupGameObjectsAndFX();
        anim.Rebind();
        GetComponent<Collider>().enabled = true;
        _triggered = false;
    }
}
