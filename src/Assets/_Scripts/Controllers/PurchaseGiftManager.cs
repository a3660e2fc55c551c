/*
 * Reads a Steam user stat once, on first access, and exposes it as a bit set of purchase gifts
 * that other code reads through Value. EAKeyTester is a debug helper: Comma logs the three bits,
 * and Period writes -1 back to the same stat.
 */
using UnityEngine;
using Steamworks;

public class EAKeyTester : MonoBehaviour
{
    void Update()
    {
        if(Input.GetKeyDown(KeyCode.Comma))
            Debug.Log($"[EAKeyTester] Purchase gift features: \n Early Access: {(PurchaseGiftManager.Value & 1) != 0}\n Valentines: {(PurchaseGiftManager.Value & 2) != 0}\n XMas: {(PurchaseGiftManager.Value & 4) != 0}");

        if(Input.GetKeyDown(KeyCode.Period))
        {
            // PurchaseGiftManager only reads the stat again on the next session, and Init turns
            // the -1 into 1 there.
            SteamUserStats.SetStat("stat_pKind", -1);
            Debug.Log("[EAKeyTester] Stats reset.");
        }
    }
}

public class PurchaseGiftManager
{
    static bool m_isInitialized = false;
    static int m_value = 0;

    public static int Value 
    {
        get 
        {
            if(!m_isInitialized)
                Init();

            return m_value;
        }
    }

    static void Init()
    {
        // Set before the Steam check, so a first read made while Steam is not ready leaves Value
        // at 0 for the rest of the session.
        m_isInitialized = true;

        if (!SteamManager.Initialized)
        {
            Debug.Log("[PurchaseGiftManager] Steam is not initialized");
            return;
        }

        if(SteamUserStats.GetStat("stat_pKind", out m_value))
        {
            Debug.Log($"[PurchaseGiftManager] Purchase type: {m_value}");

            // A negative stat, such as the -1 from the Period key, becomes 1, with only the first
            // bit set, and is stored back.
            if(m_value < 0)
            {
                m_value = 1;
                SteamUserStats.SetStat("stat_pKind", m_value);                
            }
        }
    }
}
