/*
 * A breath orb collectable whose ID comes from a serialized enum. A first pickup flags the player
 * as being prized, runs a congratulation camera shot and shows the panel. When the shot calls
 * back, the flag and panel are cleared and a coroutine animates the breath bar. A repeat pickup
 * only adds 5 coins.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BreathOrb : Collectable
{
    [Header("Item Configuration")]
    [SerializeField] private BreathOrbID uniqueID;

    [Header("Camera")]
    [SerializeField] private CameraPoint congratCamera;


    void Start()
    {
        kind = m_kind.breathOrb;
        myID = (uint)uniqueID;
        Initialize();
    }


    public override void NewCollectableAction() {
        Singleton<GameMaster>.main.PrizingPlayer = true;
        congratCamera.StartShot(Callback);
        Singleton<GameMaster>.main.congratsPanel.ShowPanel(Lang.GetString("a_breath_orb"));
    }

    public override void OldCollectableAction() {
        Singleton<GameMaster>.main.AddCoins(5);
    }


    private void Callback() {
        Singleton<GameMaster>.main.PrizingPlayer = false;
        Singleton<GameMaster>.main.congratsPanel.HidePanel();

        StartCoroutine(LiveUpdateBreathBar());
    }


    /// <summary>
    /// Refreshes the bar once before UpdateBreathPower and once after it, 0.7 s apart, with a sound
    /// on the second refresh. It then hides the bar after 1 more second.
    /// </summary>
    private IEnumerator LiveUpdateBreathBar() {

        Singleton<GameMaster>.main.breathBar.UpdateValue();
        yield return new WaitForSeconds(0.7F);

        Singleton<GameMaster>.main.UpdateBreathPower();
        Singleton<GameMaster>.main.breathBar.UpdateValue();
        Singleton<GameMaster>.main.sfx.PlayBreathBarIncrement();
        yield return new WaitForSeconds(1F);

        Singleton<GameMaster>.main.breathBar.Hide();
    }
}
