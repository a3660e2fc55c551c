/*
 * Keeps the boss visible with its arms hidden; leaving the state shows the arms again.
 */
using UnityEngine;

public class Boss03StaticState : State<Boss_03>
{
    public override void EnterState ()
    {
        owner.arms.SetActive(false);
        owner.SetVisible(true);
    }

    public override void ExitState (State<Boss_03> nextState = null)
    {
        owner.arms.SetActive(true);
    }
}
