/*
 * Acts as an interactable that saves progress and loads the skin-changer scene, and shows hangers
 * for owned skins that are not being worn. When leaving, it sets or clears the
 * spawnPoint_skinChangerReturn flag in gamebools_01; on a later Start with that flag set, the
 * player is moved to spawnPoint and the flag is cleared and saved. The interaction runs as a
 * coroutine that fades out, waits swapDelay seconds, then loads the scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SkinShowRoom : ButtonInteractable
{
    [SerializeField] private float swapDelay = 1f;
    [SerializeField] private CameraPoint cameraPoint;
    [SerializeField] private string sceneSkinChangerName;
    [SerializeField] private bool returnToLevel00;
    [SerializeField] private HomeLevelExtras extras;

    [Header("Showing Hangers")]
    [SerializeField] private List<SkinHanger> hangers = new List<SkinHanger>();

    [Header("Player Spawner")]
    [SerializeField] private Transform spawnPoint;

    Coroutine _co;

    IEnumerator Start()
    {
        // Resumes on the next frame, after other objects' Start has run, before reading GameMaster
        // data.
        yield return null;

        //Check if player has to spawn in this point
        var gm = GameMaster.main;
        if(gm != null && (gm.LocalGameData.gamebools_01 & (uint)GameBools01.spawnPoint_skinChangerReturn) > 0 )
        {
            // Unparenting first makes the copied position and rotation world-space values taken
            // from spawnPoint.
            var player = GameObject.FindGameObjectWithTag("Player").transform;
            player.SetParent(null);
            player.position = spawnPoint.position;
            player.rotation = spawnPoint.rotation;

            CameraView.main.HardReset();

            // XOR clears the flag here because the condition above proved it set; saving makes the
            // clearing survive a reload.
            gm.LocalGameData.gamebools_01 ^= (uint) GameBools01.spawnPoint_skinChangerReturn;
            gm.SaveGameData();
        }

        UpdateShowingHangers();
    }

    protected override void OnStartAction(UnityEngine.InputSystem.InputAction.CallbackContext callback)
    {
        // Unsubscribing and removing the prompt before starting keeps further A presses from
        // starting the interaction again.
        InputControl.current.Main.AButton.started -= OnStartAction;
        ContextControl.main.Remove(actionStart, button);

        if(extras != null)
        {
            extras.HideButtons();
        }

        ButtonStartInteraction();
    }

    public override void ButtonStartInteraction()
    {
        lastAction = Time.time + 1f;

        cameraPoint.StartShot();
        GameMaster.main.StaticPlayer = true;
        // Stopping a running transition leaves only one scene load in flight.
        if (_co != null)
            StopCoroutine(_co);
        _co = StartCoroutine(CallSkinChangerScene());
        onStartInteractionEvent.Invoke();
    }

    IEnumerator CallSkinChangerScene()
    {

        //Set the flag
        uint flags = GameMaster.main.LocalGameData.gamebools_01;
        if (returnToLevel00)
        {
            // Leaving with returnToLevel00 off clears any earlier flag, so the next Start does not
            // reposition the player.
            flags |= (uint) GameBools01.spawnPoint_skinChangerReturn;
        }else{
            flags &= ~(uint)GameBools01.spawnPoint_skinChangerReturn;
        }

        //Save Current Coins and Flags
        GameMaster.main.LocalGameData.spks = GameMaster.main.Coins;
        GameMaster.main.LocalGameData.gamebools_01 = flags;
        GameMaster.main.SaveGameData();

        GameMaster.main.cutoff.CutOut(0);
        yield return new WaitForSeconds(swapDelay);

        //Analytics
        Utils.ReportCustomEvent("Opened Skin Changer");

        //Call Scene
        Utils.CallScene(sceneSkinChangerName);

    }

    private void UpdateShowingHangers()
    {
        //Get SkinID from the game data
        uint skins = 0;
        uint activeSkin = 0;
        if (GameMaster.main != null)
        {
            skins = GameMaster.main.LocalGameData.skins;
            activeSkin = GameMaster.main.LocalGameData.activeSkin;
        }
        else if (SaveLoad.HasData(Utils.ActiveSaveSlot()))
        {
            GameData gameData = SaveLoad.Load<GameData>(Utils.ActiveSaveSlot());
            skins = gameData.skins;
            activeSkin = gameData.activeSkin;
        }
        else //Abort if no source is valid
        {
            return;
        }

        //Do the showing job
        for (int i = 0; i < hangers.Count; i++)
        {
            // A hanger shows when its bit is owned and its id differs from the active skin: with
            // skins = 6 and activeSkin = 2, id 4 shows, id 2 is hidden as worn, id 1 is hidden as
            // not owned.
            hangers[i].gameObject.SetActive(( (skins & (uint)hangers[i].id) != 0 ) && ( (uint)hangers[i].id != activeSkin ));
        }
    }
}
