/*
 * Shows the frame rate in a UI Text from a frame time averaged 10% toward each new value, rounded
 * and clamped to 1–99; for example, a steady 0.02 s shows 50.
 */
using UnityEngine;
using UnityEngine.UI;

public class FPSCounter : MonoBehaviour
{
    [SerializeField] private Text fpsDisplay;
    private float deltaTime = 0f;

    void Update ()
    {
        deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
        float fps = 1 / deltaTime;
        fps = Mathf.Clamp (fps, 1, 99);
        fps = Mathf.Round (fps);
        fpsDisplay.text = fps.ToString ();
    }
}
