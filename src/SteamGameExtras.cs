/*
 * Pauses the game through GameMaster.ExternalPause while the Steam overlay is open and resumes it
 * when closed; the callback is held in a field so it stays registered.
 */
using UnityEngine;
using Steamworks;


public class SteamGameExtras : MonoBehaviour
{

    private Callback<GameOverlayActivated_t> m_OverlayCallback;

    private void Start()
    {
        m_OverlayCallback = Callback<GameOverlayActivated_t>.Create(OnSteamGameOverlay);
    }

    private void OnSteamGameOverlay(GameOverlayActivated_t result)
    {
        if(result.m_bActive != 0)
        {
            GameMaster.main.ExternalPause(true);
        }
        else
            GameMaster.main.ExternalPause(false);
    }
}
