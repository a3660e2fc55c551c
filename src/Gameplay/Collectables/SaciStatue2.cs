/*
 * Statue pickup for the second statue set, stored in the gnomes2 bitfield, usable both in a level
 * (GameMaster) and on level select. Start removes the ghost and miniature on level select before
 * Initialize reads the saved bit, builds visuals and VFX, and, in a level only, hooks checkpoint
 * handling. On collection the statue hides after a delay, then either pays a repeat reward or sets
 * its bit, stores a first-collection timestamp, saves through the matching manager and shows the
 * saci panel. Player hold and camera start in NewCollectableAction and are released in
 * PanelCallback.
 */
using System;
using UnityEngine;

public class SaciStatue2 : MonoBehaviour
{
    private enum RunAt { GameMaster, LevelSelect }

    [Header("Item Configuration")]
    [SerializeField] private Gnome2ID uniqueID;
    [SerializeField] private RunAt runningAt;
    [SerializeField] protected int miniatureIndex;
    [SerializeField] protected GameObject collectObj;
    [SerializeField] protected GameObject ghostObj;

    [Header("Global Configuration")]
    [SerializeField] private bool playerShowsMiniature = true;
    [SerializeField] private float hideDelay = 2f;

    [Header("VFXs")]
    [SerializeField] protected GameObject vfxNewCollectPrefab;
    [SerializeField] protected GameObject vfxOldCollectPrefab;

    [Header("Camera")]
    [SerializeField] private CameraPoint gamemasterCamera;
    [SerializeField] private CameraPoint levelselectCamera;

    // Auxiliaries
    protected bool collectedBefore = false;
    protected ParticleSystem vfxParticles;
    protected Animator anim;
    protected bool isCollected = false;
    private bool _triggered = false;

    private void Start()
    {
        // Level select has no ghost and no player miniature; clearing them here makes the later
        // checks skip both.
        if (runningAt == RunAt.LevelSelect)
        {
            ghostObj = null;
            playerShowsMiniature = false;
        }
        Initialize();
    }

    protected void Initialize()
    {
        GameData gameData = GetGameData();

        // Read failures are logged and leave collectedBefore false.
        try { collectedBefore = (gameData.gnomes2 & (uint)uniqueID) > 0; }
        catch { Debug.Log("No loaded data to check"); }

        anim = GetComponent<Animator>();
        SetupGameObjectsAndFX();
        InitialState(collectedBefore);
        // Only GameMaster mode subscribes, and OnDestroy unsubscribes under the same condition.
        if (runningAt == RunAt.GameMaster) CheckpointManager.main.CheckForActives += CheckState;
    }

    private void OnDestroy()
    {
        if (runningAt == RunAt.GameMaster) CheckpointManager.main.CheckForActives -= CheckState;
    }

    protected void SetupGameObjectsAndFX()
    {
        collectObj.SetActive(!collectedBefore);
        if (ghostObj != null) ghostObj.SetActive(collectedBefore);
        if (vfxParticles != null) Destroy(vfxParticles.gameObject);
        // An already-collected statue on level select gets no VFX, so vfxParticles stays null and
        // Collect does not play it.
        if (collectedBefore && runningAt == RunAt.LevelSelect) return;
        vfxParticles = (collectedBefore ? Instantiate(vfxOldCollectPrefab, transform) : Instantiate(vfxNewCollectPrefab, transform)).GetComponent<ParticleSystem>();
    }

    private void CheckState()
    {
        // Statues still uncollected when the checkpoint check runs arm Restore on the temporary
        // reload.
        if (! isCollected) CheckpointManager.main.OnReload_Temporary += Restore;
    }

    public void Restore()
    {
        // Rebuilds from collectedBefore, so a statue collected since the checkpoint comes back as
        // a ghost with the old VFX; Rebind resets the animator.
        SetupGameObjectsAndFX();
        anim.Rebind();
        GetComponent<Collider>().enabled = true;
        _triggered = false;
    }

    public void NewCollectableAction(int totalCount)
    {
        switch (runningAt)
        {
            // With a miniature the player is marked as prized, otherwise held still; the same flag
            // is cleared in PanelCallback. Level select also updates its saci counter.
            case RunAt.GameMaster:
                if (playerShowsMiniature) Singleton<GameMaster>.main.PrizingPlayer = true;
                else Singleton<GameMaster>.main.StaticPlayer = true;
                gamemasterCamera.StartShot();
                break;
            
            case RunAt.LevelSelect:
                Singleton<LevelSelectManager>.main.PrizingPlayer = true;
                levelselectCamera.StartShot();
                Singleton<LevelSelectManager>.main.UpdateSaciCounter();
                break;
        }
        
        // The panel receives the combined total and calls PanelCallback once it closes.
        Singleton<SacisManager>.main.ShowSaciPanel(totalCount, PanelCallback);
    }
    
    public void OldCollectableAction()
    {
        switch (runningAt)
        {
            // One coin for a repeat find in a level; level select pays nothing.
            case RunAt.GameMaster: Singleton<GameMaster>.main.AddCoins(1); break;
        }
    }

    private void PanelCallback()
    {
        switch (runningAt)
        {
            case RunAt.GameMaster: 
                gamemasterCamera.EndShot();
                if (playerShowsMiniature) Singleton<GameMaster>.main.PrizingPlayer = false;
                else Singleton<GameMaster>.main.StaticPlayer = false;
                break;
            
            case RunAt.LevelSelect:
                levelselectCamera.EndShot();
                Singleton<LevelSelectManager>.main.PrizingPlayer = false;
                break;
        }
    }
    
    public void InitialState(bool _collected) { }

    private void OnTriggerEnter(Collider other)
    {
        if (_triggered) return;
        if (! other.CompareTag("Player") && ! other.CompareTag("PlayerCollider")) return;
        _triggered = true;
        Collect();
    }

    protected virtual void Collect()
    {
        isCollected = true;

        // Collider off plus _triggered block any further collection until Restore; HideObjects is
        // called by name after hideDelay.
        GetComponent<Collider>().enabled = false;
        Invoke("HideObjects", hideDelay);
        if (vfxParticles != null) vfxParticles.Play();
        anim.SetTrigger("vanish");

        if (collectedBefore)
        {
            OldCollectableAction();
            return;
        }

        GameData gameData = GetGameData();
        uint saciID = (uint)uniqueID;
        gameData.gnomes2 |= saciID;
        // Keys are offset by 100 from those the gnomes statues use for the same bit index; an
        // existing key keeps its first timestamp.
        int index = 100 + Utils.BitIndex(saciID);

        if (! gameData.saciTimestamp.ContainsKey(index))
            gameData.saciTimestamp.Add(index, DateTime.Now);

        // Saves through the manager that owns the data GetGameData returned.
        switch (runningAt)
        {
            case RunAt.LevelSelect:
                Singleton<LevelSelectManager>.main.SaveData();
                break;
            
            default:
                Singleton<GameMaster>.main.SaveGameData();
                break;
        }

        if (playerShowsMiniature) Singleton<GameMaster>.main.player.PreparePrizeMove(miniatureIndex, transform.position);
        // Total is Utils.BitCount of gnomes plus gnomes2, so both statue sets count toward the
        // panel figure.
        int totalCount = Utils.BitCount(gameData.gnomes) + Utils.BitCount(gameData.gnomes2);
        NewCollectableAction(totalCount);
        // Set after the reward so a later Restore shows the collected form.
        collectedBefore = true;
    }

    private void HideObjects()
    {
        collectObj.SetActive(false);
        if (ghostObj != null) ghostObj.SetActive(false);
    }

    /// <summary>
    /// Level select uses LevelSelectManager's data; every other mode uses GameMaster's.
    /// </summary>
    private GameData GetGameData()
    {
        switch (runningAt)
        {
            case RunAt.LevelSelect:
                return Singleton<LevelSelectManager>.main.LocalGameData;
            
            default:
                return Singleton<GameMaster>.main.LocalGameData;
        }
    }
}
