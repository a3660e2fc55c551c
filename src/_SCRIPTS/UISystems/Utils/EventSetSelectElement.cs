/*
 * Selects this element on enable, and Start repeats that once more. Each LateUpdate, if nothing is
 * selected and the stick's squared length exceeds 0.5 (a tilt of about 0.71), it selects itself
 * again so stick input has a target.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EventSetSelectElement : MonoBehaviour
{
    Controls controls;

    void Awake() {
        controls = new Controls();
    }

    private void Start() {
        OnEnable();
    }

    private void OnEnable() {
        controls.Enable();
        GetComponent<Selectable>().Select();
        GetComponent<Selectable>().OnSelect(null);
    }

    private void OnDisable() {
        controls.Disable();
    }

    private void LateUpdate() {

        Vector2 leftStick = controls.Main.Move.ReadValue<Vector2>();

        if (EventSystem.current.currentSelectedGameObject == null && leftStick.x * leftStick.x + leftStick.y * leftStick.y > .5f)
        {
            EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }
}
