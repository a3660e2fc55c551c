/*
 * Writes per-vertex colors into the fog mesh around a tagged Player for the material to read.
 * Trigger enter and exit assign or clear deformerObj and refill innerTimer. While the renderer is
 * visible and the timer is positive, Update first relaxes every vertex color toward white. Then,
 * if a player is inside, it lowers red and green near the player and refills the timer. After the
 * player leaves, colors keep relaxing for revertTime seconds, then updates stop.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
public class FogDeformer : MonoBehaviour
{
    [SerializeField] private float radius = 5f;
    [SerializeField] private float revertTime = 6f;
    [SerializeField] private float deformTime = 2f;
    /// <summary>
    /// Maps normalized squared distance to the red floor: 0.3 at the player's position up to 1 at
    /// the radius edge.
    /// </summary>
    [SerializeField] private AnimationCurve deformCurve = new AnimationCurve(new Keyframe(0f, 0.3f), new Keyframe(1f, 1f));
    [SerializeField] private Transform deformerObj;

    private Mesh mesh;
    private Renderer rend;
    private Vector3[] vertices;
    private Color[] colors;

    private float innerTimer;

    private void Start()
    {
        // MeshFilter.mesh returns an instance for this object, so color writes do not change a
        // shared mesh asset.
        mesh = GetComponent<MeshFilter>().mesh;

        rend = GetComponent<Renderer>();

        // Local-space positions are cached once; later changes to the mesh geometry are not picked
        // up.
        vertices = mesh.vertices;
        colors = new Color[vertices.Length];

        // init colors
        for (int i = 0; i < colors.Length; i++)
            colors[i] = Color.white;
    }

    void Update()
    {
        // While invisible, nothing updates and the timer does not count down, so reverting resumes
        // once the fog is seen again.
        if (!rend.isVisible) return;

        if (innerTimer <= 0f) return;

        RevertColors();

        if (deformerObj != null)
            PaintColors();

        mesh.colors = colors;
    }

    private void PaintColors()
    {
        for (int i = 0; i < vertices.Length; i++)
        {
            Vector3 pos = transform.TransformPoint(vertices[i]);

            // Vertices above the player are lowered to its height, so for those only horizontal
            // distance counts.
            pos.y = Mathf.Min(pos.y, deformerObj.position.y);

            Vector3 dist = pos - deformerObj.position;

            // Divides squared distance by squared radius; for example, radius 5 at 2.5 units away
            // gives 6.25/25 = 0.25, and the edge gives 1.
            float sqrMag = dist.sqrMagnitude / (radius * radius);

            // radial distance = [x]
            colors[i].r = Mathf.Min(colors[i].r, deformCurve.Evaluate(sqrMag));

            // player distance = [z from top], gradually
            float a = Mathf.Min(Mathf.Max(transform.InverseTransformPoint(deformerObj.position).z, sqrMag), colors[i].g);
            // Green moves toward its target by a fraction of deltaTime each frame, so it falls
            // gradually rather than in one step.
            colors[i].g = Mathf.Lerp(colors[i].g, a, Time.deltaTime);
        }

        // Refilled on every painting frame, so the revert countdown only starts once the player
        // has left.
        innerTimer = revertTime;
    }

    private void RevertColors()
    {
        for (int i = 0; i < colors.Length; i++)
        {
            // Red and green climb back to 1 over revertTime; for example, with 6 s each second
            // adds 1/6.
            colors[i].r = Mathf.Clamp01(colors[i].r + Time.deltaTime / revertTime);
            colors[i].g = Mathf.Clamp01(colors[i].g + Time.deltaTime / revertTime);

            // Maps red from 0.5–1 onto t from 0–1; red below 0.5 gives a negative t.
            float t = (colors[i].r - 0.5f) * 2f;

            // Blue decays at (1 - t)/deformTime per second, so it falls faster when red is low,
            // but it never drops below red.
            colors[i].b = Mathf.Max(colors[i].r, colors[i].b - (1f - t) * (Time.deltaTime / deformTime));
        }

        innerTimer -= Time.deltaTime;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player")) return;

        deformerObj = other.transform;
        innerTimer = revertTime;
    }
    private void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag("Player")) return;

        deformerObj = null;
    }
}
