/*
 * Base for main-menu states: Setup stores the owner and every hook is an empty virtual, so a state
 * overrides only the lifecycle and button calls it handles.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public abstract class MenuState
{
    public MainMenuManager owner;

    public virtual void Setup(MainMenuManager _owner) {
        owner = _owner;
    }

    public virtual void EnterState() {}

    public virtual void ExitState(MenuState nextState) {}

    public virtual void UpdateState() {}

    public virtual void Confirm() { }

    public virtual void Cancel() { }

    public virtual void YButton() { }

    public virtual void XButton() { }

    public virtual void SetButtonSelected() { }
}
