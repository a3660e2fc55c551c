/*
 * Shows a power-up's icon with a fill that drains over the given duration, then hides the panel.
 * Starting a new timer stops the running one, so only one timer drives the fill.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PowerUpContainer : MonoBehaviour {
    [Header("Power Up Configuration"), SerializeField] GameObject panel;
    [SerializeField] Image icon;
    [SerializeField] Image timerFill;

    private Coroutine timerCo;

    public void StartPowerUpTimer(PowerUp powerUp, float duration) {
        icon.sprite = powerUp.powerUpIcon;
        panel.SetActive(true);

        if (timerCo != null)
            StopCoroutine(timerCo);
        timerCo = StartCoroutine(Timer(duration));
    }

    public void Hide() {
        if (timerCo != null) {
            StopCoroutine(timerCo);
            timerCo = null;
        }
        panel.SetActive(false);
    }

    /// <summary>
    /// With a 5 s duration, t rises by about 1/300 per 60 fps frame. timerCo is cleared at the end,
    /// so a later Hide has nothing to stop.
    /// </summary>
    IEnumerator Timer(float duration) {
        float t = 0;
        while (t < 1) {
            timerFill.fillAmount = 1 - t;
            t += Time.deltaTime / duration;
            yield return null;
        }
        timerFill.fillAmount = 0;
        timerCo = null;
        panel.SetActive(false);
    }
}
