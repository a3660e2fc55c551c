using UnityEngine;
using UnityEngine.Events;

public class AnimFunctions : MonoBehaviour
{
    [SerializeField] private UnityEvent onShowPlayerEvent;

    /// <summary>
    /// Meant to be called from an animation event; it turns off the whole object, so the Animator
    /// stops with it.
    /// </summary>
    public void DisableMe() {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Called from an animation event, so the configured listeners run on a frame set by the clip.
    /// </summary>
    public void ShowPlayer() {
        // Método llamado por la animación que invoca el evento configurado.
        onShowPlayerEvent.Invoke();
    }
}
