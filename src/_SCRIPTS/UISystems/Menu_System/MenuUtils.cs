/*
 * Plays a panel's exit trigger, or deactivates it when it has no Animator; inactive objects are
 * skipped.
 */
using UnityEngine;

public static class MenuUtils 
{
    public static void AnimExit(this GameObject go) {
        if (!go.activeInHierarchy)
            return;

        Animator anim = go.GetComponent<Animator>();

        if (anim != null)
            anim.SetTrigger("exit");
        else
            go.SetActive(false);
    }
}
