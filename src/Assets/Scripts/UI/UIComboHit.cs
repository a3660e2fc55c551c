/*
 * Shows the current hit count and a reward panel that hides itself after rewardTime. A new reward
 * restarts that timer. The hit panel stays visible until Hide.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIComboHit : MonoBehaviour {
    [Header("Hits"), SerializeField] GameObject hitPanel;
    [SerializeField] Text hitLabel;

    [Header("Reward"), SerializeField] GameObject rewardPanel;
    [SerializeField] Text rewardName;
    [SerializeField] Text rewardScore;
    [SerializeField] float rewardTime = 2f;

    private Coroutine rewardCo;

    public void SetValue(int value) {
        hitLabel.text = value.ToString();
        hitPanel.SetActive(true);
    }

    public void ShowReward(int score, string comboName) {
        rewardName.text = comboName;
        rewardScore.text = "+" + score;
        rewardPanel.SetActive(true);

        // Restarting the timer gives a second reward its full rewardTime, so the first reward's
        // timer cannot cut it short.
        if (rewardCo != null)
            StopCoroutine(rewardCo);
        rewardCo = StartCoroutine(HideReward());
    }

    public void Hide() {
        hitPanel.SetActive(false);
    }

    IEnumerator HideReward() {
        yield return new WaitForSeconds(rewardTime);
        rewardCo = null;
        rewardPanel.SetActive(false);
    }
}
