/*
 * Diary page pickup: a first find plays a camera shot, a sound and the page's dialogue, then
 * refreshes the page counter; a repeat find gives 5 coins.
 */
using UnityEngine;

public class DiaryPage : Collectable
{
    [Header("•Page Configuration")]
    [SerializeField] private DiaryPageID pageID;
    [SerializeField] private DialogueRoot pageDialogueRoot;
    [Header("•Camera")]
    [SerializeField] private CameraPoint cameraPoint;

    [Header("•Analytics")]
    [SerializeField] private string eventNamePrefix = "got_";

    private void Start()
    {
        // kind and myID must be set before Initialize reads them.
        kind = m_kind.diaryPage;
        myID = (uint)pageID;
        Initialize();
    }

    protected override void Collect()
    {
        base.Collect();
        // The event name is the prefix followed by the page ID's enum name, sent on every
        // collection.
        Utils.ReportCustomEvent(eventNamePrefix + pageID.ToString());
    }

    public override void NewCollectableAction()
    {
        Singleton<GameMaster>.main.PrizingPlayer = true;
        cameraPoint.StartShot();
        Singleton<GameMaster>.main.sfx.PlayFoundDiaryPage();
        DialogueManager.main.StartDialogue(pageDialogueRoot, Callback, false, null);
    }
    
    public override void OldCollectableAction()
    {
        Singleton<GameMaster>.main.AddCoins(5);
    }

    /// <summary>
    /// Runs when the dialogue ends: releases the player, updates the counter and closes the camera
    /// shot.
    /// </summary>
    private void Callback()
    {
        Singleton<GameMaster>.main.PrizingPlayer = false;
        Singleton<GameMaster>.main.pagesCounter.UpdateValue();
        cameraPoint.EndShot(false);
    }
}
