/*
 * At start, logs the current Steam user's ID three ways: its runtime type, its raw 64-bit value
 * and its string form.
 */
using UnityEngine;
using Steamworks;
public class SteamTestScript : MonoBehaviour
{
    public Achivevement_SKU achivevement;
    public SteamStats_APIname stat;
    public int statValue;

    private void Start()
    {
        CSteamID id = SteamUser.GetSteamID();
        Debug.Log("Tipo: " + id.GetType());
        Debug.Log("Ulong: " + id.m_SteamID);
        Debug.Log("Steam Test: User ID=" + id);
    }

    void Update()
    {

    }
}
