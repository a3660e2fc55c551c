/*
 * Shows the orbs the player has collected in the home area, with a counter panel and camera shot
 * while the player interacts. Start reads the save's orb bit mask to show each orb, and the
 * interaction calls freeze the player while the panel is open.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OrbsHomeCounter : ButtonInteractable
{
    [Header("•Orbs")]
    [SerializeField]
    private List<GameObject> orbs = new List<GameObject>();

    [SerializeField]
    private CameraPoint cameraPoint;
    [SerializeField]
    private GameObject panel;
    [SerializeField]
    private Text orbsCounter;
    bool isActive;

    // Start is called before the first frame update
    IEnumerator Start()
    {
        panel.SetActive(false);
        // The save data is read only after two frames have passed.
        yield return null;
        yield return null;

        GameData data = GameMaster.main.LocalGameData;
        for(int i = 0; i < orbs.Count; i++)
        {
            // Bit i of brOrb shows orbs[i]. For example, brOrb 5 (binary 101) shows orbs 0 and 2.
            orbs[i].SetActive((data.brOrb >> i & 0x1) != 0);
        }
    }

    public override void ButtonStartInteraction()
    {
        base.ButtonStartInteraction();

        GameMaster.main.StaticPlayer = true;
        // The count is zero-padded to two digits, so 3 orbs read "03/10".
        orbsCounter.text = Utils.BitCount(GameMaster.main.LocalGameData.brOrb).ToString("00") + "/10";
        panel.SetActive(true);
        cameraPoint.StartShot();
        isActive = true;
    }

    public override void ButtonEndInteraction()
    {
        cameraPoint.EndShot(false);
        // The camera, panel and player are released before the base class ends the interaction.
        MenuUtils.AnimExit(panel);
        GameMaster.main.StaticPlayer = false;
         isActive = false;

        base.ButtonEndInteraction();
    }
}
