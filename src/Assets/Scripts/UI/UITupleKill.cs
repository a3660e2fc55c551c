/*
 * Shows a multi-kill name with its bonus, then hides the panel after showTime. A new kill shown
 * before then restarts the timer.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UITupleKill : MonoBehaviour {
    [Header("Tuple Configuration"), SerializeField] GameObject panel;
    [SerializeField] Text killLabel;
    [SerializeField] Text bonusLabel;
    [SerializeField] float showTime = 2f;

    private Coroutine showCo;

    public void SetTuple(string killName, int killBonus) {
        killLabel.text = killName;
        // A bonus of 50 reads "+50".
        bonusLabel.text = "+" + killBonus;
        panel.SetActive(true);

        if (showCo != null)
            StopCoroutine(showCo);
        showCo = StartCoroutine(HideLater());
    }

    IEnumerator HideLater() {
        yield return new WaitForSeconds(showTime);
        showCo = null;
        panel.SetActive(false);
    }
}
