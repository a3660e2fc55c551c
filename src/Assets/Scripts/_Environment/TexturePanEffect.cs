/*
 * Animates a material texture offset from startOffset to endOffset over lifeTime seconds, shaped
 * by lerpCurve. The animation restarts each time the object is enabled, and the object deactivates
 * itself when the run finishes. Unless playOnAwake is set, Awake deactivates the object, so the
 * animation runs when something later enables it.
 */
using UnityEngine;

public class TexturePanEffect : MonoBehaviour
{
    [SerializeField] private float lifeTime = 1f;
    [SerializeField] private string textureName = "_MainTex";
    [SerializeField] private Vector2 startOffset;
    [SerializeField] private Vector2 endOffset;
    [SerializeField] private AnimationCurve lerpCurve = new AnimationCurve(new Keyframe[] { new Keyframe(0f, 0f), new Keyframe(1f, 1f) });
    [SerializeField] private bool playOnAwake;

    private Material mat;
    private Coroutine co;

    private void Awake()
    {
        // Renderer.material creates a per-object material instance, so the offset does not change
        // other renderers that share the asset.
        mat = GetComponent<Renderer>().material;

        if (!playOnAwake)
        {
            gameObject.SetActive(false);
        }
    }
    private void OnEnable()
    {
        // The material is fetched here too in case OnEnable runs before it has been assigned.
        if (mat == null) mat = GetComponent<Renderer>().material;

        if (co != null)
            StopCoroutine(co);

        co = StartCoroutine(OffsetAnimation());
    }
    private void OnDisable()
    {
        if (co != null)
            StopCoroutine(co);
    }

    public System.Collections.IEnumerator OffsetAnimation()
    {
        float t = 0f;

        while(t < 1f)
        {
            mat.SetTextureOffset(textureName, Vector2.Lerp(startOffset, endOffset, lerpCurve.Evaluate(t)));

            // Progress advances by frame time divided by lifeTime; for example, lifeTime 0.5 at 60
            // fps takes about 30 frames.
            t += Time.deltaTime / lifeTime;

            yield return null;
        }

        // Deactivating ends the run, and the next enable starts it again from startOffset.
        gameObject.SetActive(false);
    }
}
