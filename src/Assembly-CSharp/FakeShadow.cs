/*
 * Keeps a shadow object under this transform by raycasting straight down each frame onto the given
 * layers. The shadow sits just above the hit point and can optionally face along the surface
 * normal. The shadow is spawned once in Awake as a child, and its renderer's visibility together
 * with isActive decides whether the raycast runs. When nothing is hit within maxDistance the
 * shadow is hidden, and a later hit shows it again. On enable the shadow reappears at once or,
 * with animEntry, grows from minSize to shadowSize over animTime seconds through a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FakeShadow : MonoBehaviour
{
    [Header ("•Behaviour")]
    public float groundOffset = 0.02f;
    public LayerMask layer;
    public float maxDistance = 10f;
    public float shadowSize = 0.5f;
    public bool alignPlane = true;
    public GameObject shadowPrefab;
    [Space (16)]
    [Header ("•Animated Entry")]
    public bool animEntry = false;
    public float minSize = 0.2f;
    public float animTime = 1f;
    public bool isActive = true;

    private Transform shadow;
    private Renderer rend;
    private Coroutine co;

    private void Awake ()
    {
        if (shadow == null)
        {
            // It is rotated 90 degrees about X and parented to this object, so it moves with the
            // object between raycasts.
            shadow = Instantiate (shadowPrefab, transform.position, Quaternion.AngleAxis (90, Vector3.right), transform).transform;
            shadow.localScale = Vector3.one * shadowSize;
        }
        rend = shadow.GetComponent<Renderer> ();
    }

    private void Update ()
    {
        // The raycast is skipped only while the shadow is active but off-screen; a hidden shadow
        // is never visible, so it keeps raycasting and can reappear.
        if (!rend.isVisible && isActive) return;

        RaycastHit hit;
        Ray ray = new Ray (transform.position, Vector3.down);
        if (Physics.Raycast (ray, out hit, maxDistance, layer))
        {
            if (!isActive)
            {
                shadow.gameObject.SetActive (true);
                isActive = true;
            }

            shadow.position = hit.point + (Vector3.up * groundOffset);
            if (alignPlane)
                shadow.rotation = Quaternion.LookRotation (-hit.normal);
        }
        else
        {
            if (isActive)
            {
                shadow.position = transform.position;
                shadow.gameObject.SetActive (false);
                isActive = false;
            }
        }
    }

    private void OnDisable ()
    {
        if (shadow != null)
            shadow.gameObject.SetActive (false);
    }
    private void OnEnable ()
    {
        if (shadow != null)
        {
            if (!animEntry)
            {
                shadow.gameObject.SetActive (true);
                isActive = true;
            }
            else
            {
                if (co != null) StopCoroutine (co);
                co = StartCoroutine (ShadowSizeAnim ());
            }
        }
    }

    private IEnumerator ShadowSizeAnim ()
    {
        float t = 0f;
        Vector3 s0 = Vector3.one * minSize;
        Vector3 s1 = Vector3.one * shadowSize;

        shadow.gameObject.SetActive (true);
        isActive = true;

        while (t < 1f)
        {
            shadow.localScale = Vector3.Lerp (s0, s1, Mathf.SmoothStep (0, 1, t));
            t += Time.deltaTime/animTime;
            yield return null;
        }

        shadow.localScale = Vector3.one * shadowSize;
    }
}
