/*
 * Shows the active save's completion percentage and, if a label is assigned, its total played
 * time. Data comes from the running GameMaster when there is one, or else is loaded from the
 * active save slot; with neither, it logs and leaves the labels unchanged. Awake copies the
 * inspector skin flags into a static field so other code can read them without a reference to this
 * object.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameProgress : MonoBehaviour
{
    [SerializeField]
    private Text progressLabel;

    [SerializeField]
    private Text timePlayedLabel = default;

    /// <summary>
    /// Skins that for some reason don't count on the total game progress.
    /// </summary>
    [SerializeField, Tooltip("Skins that for some reason don't count on the total game progress."), BitFlag(typeof(SkinID))]
    private SkinID dontCountSkins = default;

    /// <summary>
    /// Static copy of the excluded skin flags as raw bits, filled in Awake.
    /// </summary>
    public static uint p_dontCountSkins = 0;

    private void Awake()
    {
        p_dontCountSkins = (uint)dontCountSkins;
    }

    void Start()
    {
        UpdatePercentage();
    }

    public void UpdatePercentage()
    {
        GameData gameData;
        if (GameMaster.main != null)
        {
            gameData = GameMaster.main.LocalGameData;
        }
        else if (SaveLoad.HasData(Utils.ActiveSaveSlot()))
        {
            gameData = SaveLoad.Load<GameData>(Utils.ActiveSaveSlot());
        }
        else
        {
            Debug.Log("[GameProgress] No data to load.");
            return;
        }

        // The "00%" format multiplies by 100, so 0.456 shows as "46%" and 0.05 as "05%".
        progressLabel.text = Utils.GetProgress(gameData).ToString("00%");
        if (timePlayedLabel != null)
        {
            timePlayedLabel.text = TotalPlayedTime.SecondsToTimeDate(gameData.playedTime);
        }
    }
}
