/*
 * Shows the saci prize panel with a counter and a message drawn from the shuffled list, then waits
 * for the A button to close it. ShowSaciPanel starts a coroutine that arms the A listener only
 * after readTime seconds. The listener unsubscribes itself, runs the stored callback, and then
 * ClosePanel animates the panel out and sets the achievement.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using FMODUnity;

public class SacisManager : Singleton<SacisManager>
{
    [SerializeField] private List<string> messages = new List<string>();
    [Header("Sounds")]
    [EventRef] [SerializeField] private string sfx_prize  = "";
    [EventRef] [SerializeField] private string sfx_closePanel  = "";

    [SerializeField] private Text counterSaci;
    [SerializeField] private Text messageSaci;
    [SerializeField] private GameObject panelSaci;
    [SerializeField] private GameObject nextArrow;

    private Coroutine co;
    private System.Action callback;
    private float readTime = 1f;

    void Awake()
    {
        // A newer instance replaces the old one and destroys the old one's whole GameObject.
        if (main != null)
        {
            Destroy(main.gameObject);
        }
        main = this;
    }

    void Start()
    {
        panelSaci.SetActive(false);
        nextArrow.SetActive(false);
        messages.Shuffle();
    }

    void OnDestroy() {
        // Removes the A listener in case the object is destroyed while the panel is still waiting
        // for input.
        InputControl.current.Main.AButton.started -= InputListener;
    }

    public void ShowSaciPanel(int count = 0, System.Action _callback = null)
    {
        counterSaci.text = count.ToString("00");
        messageSaci.text = Lang.GetString(messages.GetRandomElement());
        panelSaci.SetActive(true);
        callback = _callback;

        if (co != null) StopCoroutine(co);

        co = StartCoroutine(IEInputListener());

        RuntimeManager.PlayOneShot(sfx_prize);
    }

    private void ClosePanel()
    {
        if (co != null) StopCoroutine(co);

        nextArrow.SetActive(false);
        panelSaci.AnimExit();
        RuntimeManager.PlayOneShot(sfx_closePanel);

        if (SteamAchievementsManager.main != null)
            SteamAchievementsManager.main.SetAchievement(Achivevement_SKU.sku_17_saciDiscover);
    }

    IEnumerator IEInputListener()
    {
        yield return new WaitForSeconds(readTime);

        nextArrow.SetActive(true);
        InputControl.current.Main.AButton.started += InputListener;
    }

    /// <summary>
    /// The parameter shadows the callback field, hence this.callback. The caller's callback runs
    /// before the panel closes.
    /// </summary>
    private void InputListener(UnityEngine.InputSystem.InputAction.CallbackContext callback)
    {
        InputControl.current.Main.AButton.started -= InputListener;

        if (this.callback != null) this.callback();

        ClosePanel();
    }
}
