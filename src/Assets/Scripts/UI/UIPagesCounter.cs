/*
 * Displays the page count as two digits, e.g. 5 as 05, refreshing it and playing the pop animation
 * on each value update.
 */
using UnityEngine.UI;
using UnityEngine;

public class UIPagesCounter : UIAnimated {
    [Header("Counter Configuration"), SerializeField] Text textLabel;

    private Animator anim;

    void Start() {
        anim = GetComponent<Animator>();
        textLabel.text = GameMaster.main.Pages.ToString("00");
        Initialize();
    }

    public override void OnUpdateValue() {
        textLabel.text = GameMaster.main.Pages.ToString("00");
        anim.SetTrigger("pop");
    }
}
