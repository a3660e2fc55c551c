// Stand-in for the SteamManager sample MonoBehaviour that ships as source with Steamworks.NET (global namespace):
// the one in the scene calls SteamAPI.Init in Awake, RunCallbacks in Update and Shutdown when destroyed.
// Unlike the sample, reading Initialized does not create one: Steam counts as initialized while a scene holds it.
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    protected static SteamManager s_instance;

    protected bool m_bInitialized = false;

    public static bool Initialized
    {
        get { return s_instance != null && s_instance.m_bInitialized; }
    }

    protected virtual void Awake()
    {
        if (s_instance != null)
        {
            Destroy(gameObject);
            return;
        }
        s_instance = this;

        DontDestroyOnLoad(gameObject);

        // Unlike the sample, no RestartAppIfNecessary call comes before Init.
        m_bInitialized = SteamAPI.Init();
        if (!m_bInitialized)
            Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed.");
    }

    protected virtual void OnDestroy()
    {
        if (s_instance != this)
            return;

        s_instance = null;

        if (!m_bInitialized)
            return;

        SteamAPI.Shutdown();
    }

    protected virtual void Update()
    {
        if (!m_bInitialized)
            return;

        SteamAPI.RunCallbacks();
    }
}
