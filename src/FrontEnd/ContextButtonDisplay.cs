/*
 * Initializes at Start; each value update fires the assigned Animator's pop trigger.
 */
using UnityEngine;

public class ContextButtonDisplay : UIAnimated
{
    [SerializeField] private Animator anim;

    private void Start()
    {
        Initialize();
    }

    public override void OnUpdateValue()
    {
        if (anim != null) anim.SetTrigger("pop");
    }
}
