/*
 * Reacts to this camera's collider entering and leaving water triggers. A counter makes
 * overlapping water volumes act as one. The first entry fires the enter event and the splash
 * particles, and the last exit fires the exit event and plays the water-drops lens effect. After a
 * game over, the next exit clears the drops instead of animating them.
 */
using UnityEngine;
using UnityEngine.Events;

public class CameraFXControl : MonoBehaviour
{
    [SerializeField] private AnimationCurve dropsCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));

    [SerializeField] private UnityEvent onUnderwaterEnterEvent;
    [SerializeField] private UnityEvent onUnderwaterExitEvent;

    [SerializeField] private CameraEffectWaterDrops drops;
    [SerializeField] private ParticleSystem fx_waterEnter;

    private bool comingFromGameover;
    private Coroutine co;
    private int waterTriggersIn = 0;

    private void Start()
    {
        GameMaster.GameOverDelegate += OnGameOver;
    }
    private void OnDestroy()
    {
        GameMaster.GameOverDelegate -= OnGameOver;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Water")) return;

        // The test uses the count before the increment, so only the first overlapping volume gets
        // through.
        if (waterTriggersIn++ <= 0)
        {
            Debug.Log("Camera enters in water");
            onUnderwaterEnterEvent.Invoke();
            fx_waterEnter.Play();
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag("Water")) return;

        // Nothing happens here until every overlapping water volume has been left.
        if(--waterTriggersIn <= 0)
        {
            Debug.Log("Camera exits water: " + GameMaster.main.state);
            onUnderwaterExitEvent.Invoke();
            if (co != null) StopCoroutine(co);

            // GameMaster's game-over delegate sets this flag, and this single exit uses it up.
            if (comingFromGameover)
            {
                comingFromGameover = false;
                drops.mat.SetFloat("_Amount", 0f);
                drops.enabled = false;
            }
            else
            {
                co = StartCoroutine(WaterOnLensFX());
            }
        }
    }

    private System.Collections.IEnumerator WaterOnLensFX()
    {
        drops.enabled = true;
        float t = 0;
        while (t < 1f)
        {
            drops.mat.SetFloat("_Amount", dropsCurve.Evaluate(t));

            // Dividing by 2 makes the drops last two seconds while dropsCurve is sampled from 0 to
            // 1.
            t += Time.deltaTime / 2;
            yield return null;
        }
        drops.enabled = false;
    }

    private void OnGameOver()
    {
        comingFromGameover = true;
    }
}
