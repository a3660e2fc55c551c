/*
 * Animated UI icon that fires its Animator's pop trigger whenever its value updates.
 */
using UnityEngine;

public class UISwapIcon : UIAnimated
{
    private Animator anim;

    private void Start()
    {
        anim = GetComponent<Animator>();

        Initialize();
    }

    public override void OnUpdateValue()
    {
        anim.SetTrigger("pop");
    }
}
