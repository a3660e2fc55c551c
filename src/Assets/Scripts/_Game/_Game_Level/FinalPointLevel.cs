/*
 * Marks the level goal. The first Player to enter starts the finishing camera shot, slides the
 * player onto centerPosition, fires the finish event, tells GameMaster to finish the level and
 * plays particles. The activated flag makes this happen once per object lifetime.
 */
using UnityEngine;

public class FinalPointLevel : MonoBehaviour
{
    [SerializeField] private CameraPoint cameraPoint;
    [SerializeField] private Transform centerPosition;
    [SerializeField] private ParticleSystem fxParticles;

    [Header("Events")]
    [SerializeField] private UnityEngine.Events.UnityEvent onFinishLevelEvent;

    private bool activated;

    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player") || activated) return;

        activated = true;

        cameraPoint.StartShot();

        // The move runs as a coroutine, so the event and FinishLevel fire on this same frame
        // before the player has moved.
        StartCoroutine(PlacePlayer(other.transform));

        onFinishLevelEvent.Invoke();

        // finish
        GameMaster.main.FinishLevel();

        fxParticles.Play();
    }

    private System.Collections.IEnumerator PlacePlayer(Transform player)
    {
        Vector3 oldPos = player.position;
        Quaternion oldRot = player.rotation;

        float t = 0f;

        while(t < 1f)
        {
            player.position = Vector3.Lerp(oldPos, centerPosition.position, t);
            player.rotation = Quaternion.Lerp(oldRot, centerPosition.rotation, t);

            // Unscaled time keeps the 0.2-second move progressing even if time scale is changed
            // when the level finishes.
            t += Time.unscaledDeltaTime / 0.2f;

            yield return null;
        }

        // Snaps exactly onto the target, because the loop's last step uses a t just below 1.
        player.position = centerPosition.position;
        player.rotation = centerPosition.rotation;
    }
}
