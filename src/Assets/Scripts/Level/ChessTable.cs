/*
 * A button-interactable chessboard display built from saved tile bits. Setup hides the panel and
 * takes game data from GameMaster, else from the active save slot, else from a new GameData. It
 * deactivates the whole table if the table flag in gamebools_01 is clear. Otherwise it shows each
 * white and black tile object whose bit is set, and the counter shows the total out of 64.
 * Starting or ending the interaction sets lastAction one second ahead, runs or ends a camera shot,
 * freezes or frees the player, and shows or animates out the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ChessTable : ButtonInteractable
{
    [Header("Configurations")]
    [SerializeField] private CameraPoint cameraPoint;
    [SerializeField] private GameObject panel;
    [SerializeField] private Text counter;

    [Header("Tiles")]
    [SerializeField] private List<GameObject> tiles_w = new List<GameObject>();
    [SerializeField] private List<GameObject> tiles_b = new List<GameObject>();

    // Private
    private bool isActive = false;
    

    void Start(){
        Setup();
    }

    public void Setup() {
        panel.SetActive(false);
        counter.text = "00/64";

        uint tiles = 0;

        GameData gameData;
        if (Singleton<GameMaster>.main != null) {
            gameData = Singleton<GameMaster>.main.LocalGameData;
        } else if(SaveLoad.HasData(Utils.ActiveSaveSlot())){   
            gameData = SaveLoad.Load<GameData>(Utils.ActiveSaveSlot());
        } else {
            gameData = new GameData();
        }

  
        if ((gameData.gamebools_01 & (uint)GameBools01.table) == 0) {
            HideTable();            
            return;
        }

        tiles = gameData.tiles_w;
        // List index i maps to bit i, starting at bit 0. For example, a mask of 0b101 shows tiles
        // 0 and 2.
        uint id = 1;
        for (int i = 0; i < tiles_w.Count; i++) {
            tiles_w[i].SetActive((tiles & id) != 0);
            id = id << 1;
        }


        tiles = gameData.tiles_b;
        id = 1;
        for (int i = 0; i < tiles_b.Count; i++) {
            tiles_b[i].SetActive((tiles & id) != 0);
            id = id << 1;
        }

        // Counts the set bits of both masks; for example, 20 white and 12 black give 32/64.
        int bits = Utils.BitCount(gameData.tiles_b);
        bits += Utils.BitCount(gameData.tiles_w);
        counter.text = bits.ToString("00") + "/64";
    }


    void HideTable() {
        gameObject.SetActive(false);
    }


    public override void ButtonStartInteraction(){
        lastAction = Time.time + 1F;
        isActive = true;
        cameraPoint.StartShot();

        Singleton<GameMaster>.main.StaticPlayer = true;
        panel.SetActive(true);

        onStartInteractionEvent.Invoke();
    }
    public override void ButtonEndInteraction(){
        lastAction = Time.time + 1F;
        isActive = false;
        cameraPoint.EndShot(false);

        Singleton<GameMaster>.main.StaticPlayer = false;
        panel.GetComponent<Animator>().SetTrigger("exit");

        onEndInteractionEvent.Invoke();
    }
}
