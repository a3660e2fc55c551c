/*
 * A button-interactable showroom of collected chess pieces. On start it hides the panel and reads
 * the piece bit mask from GameMaster's game data, or else from the active save slot, or uses 0. It
 * then activates each ShowroomPiece whose kind bit is set and fills the white and black counters.
 * Starting or ending the interaction sets lastAction one second ahead, starts or ends a camera
 * shot, freezes or frees the player, and shows the panel or triggers its exit animation.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ChessPiecesShowroom : ButtonInteractable
{
    [SerializeField] private CameraPoint cameraPoint;

    [Header("UI Configuration")]
    [SerializeField] private GameObject panel;
    [SerializeField] private UnityEngine.UI.Text whiteCounter;
    [SerializeField] private UnityEngine.UI.Text blackCounter;

    [SerializeField] private List<ShowroomPiece> pieces = new List<ShowroomPiece>();

    // Private
    private bool isActive = false;
   

    void Start(){
        panel.SetActive(false);       
        SetupShowroom();
    }

    private void SetupShowroom() {
        // This local shadows the serialized pieces list, which is why the loop below reaches the
        // list through this.pieces.
        uint pieces = 0;

        if(Singleton<GameMaster>.main != null) {
            pieces = Singleton<GameMaster>.main.LocalGameData.pieces;
        }else if (SaveLoad.HasData(Utils.ActiveSaveSlot())) {
            GameData gameData = SaveLoad.Load<GameData>(Utils.ActiveSaveSlot());
            pieces = gameData.pieces;
        }

        foreach (ShowroomPiece p in this.pieces)
            p.pieceObj.SetActive(((uint)p.pieceKind & pieces) != 0);


        // White pieces use the low 16 bits and black pieces the high 16. For example, 0x00030001
        // gives 01/16 white and 02/16 black.
        uint white = pieces & 0x0000FFFF;
        uint black = pieces & 0xFFFF0000;
        whiteCounter.text = Utils.BitCount(white).ToString("00") + "/16";
        blackCounter.text = Utils.BitCount(black).ToString("00") + "/16";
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
