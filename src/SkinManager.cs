/*
 * Builds the list of owned skins from the save's bit masks, puts on the saved active skin, and
 * lets the player cycle, reset and save a choice. Start loads GameData, places a default Skin at
 * index 0, then adds each configured skin whose id bit is set in gd.skins. SetSkin swaps the
 * static activeSkin, toggling skin state, the base mesh and the flicker material. SaveActiveSkin
 * writes the choice back and reports it to analytics and a Steam stat.
 */
using System.Collections.Generic;
using UnityEngine;

public class SkinManager : MonoBehaviour
{
    [Header("Skins Configuration")]
    [SerializeField] private List<Skin> allSkins = new List<Skin>();

    public List<Skin> availableSkins = new List<Skin>();
    public static Skin activeSkin = new Skin();

    [Header("•Player")]
    [SerializeField] private GameObject baseMesh;
    [SerializeField] private PlayerDamageFlicker flicker;

    private int index = 0;
    private GameData gd;

    void Start()
    {
        flicker = GetComponent<PlayerDamageFlicker>();
        //Load Game Data
        gd = GetGameData();

        //Setup available default skin
        Skin defaultSkin = new Skin();
        // The default skin is placed at index 0, which ResetSkin relies on; it is built fresh
        // rather than taken from allSkins.
        availableSkins.Insert(0, defaultSkin); //first skin
        activeSkin = defaultSkin;

        //Search available avatars
        foreach (var skin in allSkins)
        {
            //Reset to not activated
            skin.SetSkinActive(false);

            //Check if it's available and add to the list
            if ((gd.skins & (uint)skin.id) > 0)
            {
                availableSkins.Add(skin);

                //Check if it's active and pick it
                if ((gd.activeSkin & (uint)skin.id) > 0)
                {
                    // index tracks the active entry so NextSkin advances from it; if several ids
                    // match gd.activeSkin, the last one wins.
                    index = availableSkins.IndexOf(skin);
                    SetSkin(skin);
                }

            }
        }
    }

    private GameData GetGameData()
    {
        GameData gameData;
        
        if(GameMaster.main != null)
        {
            gameData = GameMaster.main.LocalGameData;
        }else{
            // Without a GameMaster the save slot is read directly, and SaveActiveSkin writes back
            // to the same slot.
            gameData = SaveLoad.Load<GameData>(Utils.ActiveSaveSlot());
        }

        return gameData;
    }

    public void NextSkin()
    {
        index++;

        // Wraps around: with three available skins, index 2 steps to 0, the default.
        if(index >= availableSkins.Count)
        {
            index = 0;
        }

        SetSkin( availableSkins[index] );
    }

    public void ResetSkin()
    {
        if (activeSkin == availableSkins[0])
            return;
        SetSkin(availableSkins[0]);
        // index is reset so the next NextSkin moves to entry 1.
        index = 0;
    }

    public void SetSkin (Skin _skin)
    {
        //Reset Old Skin
        if (activeSkin != null)
        {
            activeSkin.SetSkinActive(false);

            // The old skin may have hidden the base mesh; it is shown again before the new skin
            // decides whether to hide it.
            if (activeSkin.hidePlayerBaseArt) baseMesh.SetActive(true);
        }

        //Setup new Skin

        activeSkin = _skin;
        activeSkin.SetSkinActive(true);

        if (_skin.hidePlayerBaseArt) baseMesh.SetActive(false);
        

        //Set Flicker Material
        if (flicker != null)
        {
            if (activeSkin.flickerMaterial != null)
            {
                // A skin without a flickerMaterial keeps whatever material the flicker already
                // had.
                flicker.mat = activeSkin.flickerMaterial;
            }
        }
    }


    public void SaveActiveSkin()
    {
        //Set active and used skins
        gd.activeSkin = (uint) activeSkin.id;
        gd.skinsUsed |= (uint) activeSkin.id;

        //Save the data
        if(GameMaster.main != null)
        {
            GameMaster.main.SaveGameData();
        }else{
            SaveLoad.Save(gd, Utils.ActiveSaveSlot());
        }

        //Analytics
        SendAnalytics();

        //Check Achievement
        if (SteamAchievementsManager.main != null)
        {
            // The stat receives Utils.BitCount of the skinsUsed mask.
            SteamAchievementsManager.main.SetStatValue(SteamStats_APIname.stat_changedSkins, Utils.BitCount(gd.skinsUsed));
        }
    }

    private void SendAnalytics()
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("Chosen Skin", activeSkin.name);
        Utils.ReportCustomEvent("chosen_skin", parameters);
    }

}
