/*
 * While the player is inside this object's trigger, writes the player position and the shared
 * radius into each listed material's _Center and _Radius every frame. Start resets the radius and
 * each material's _Debug to zero.
 */
using System.Collections.Generic;
using UnityEngine;

public class InvisibleSurfaceControl : MonoBehaviour
{
    [SerializeField] List<Material> mats = new List<Material>();

    private Transform player;
    /// <summary>
    /// Static, so one value drives every instance; PowerUpManager animates it and these components
    /// only read it.
    /// </summary>
    public static float radius;
    private bool triggerActive;

    // Start is called before the first frame update
    void Start()
    {
        radius = 0;

        foreach (Material mat in mats)
        {
            mat.SetFloat("_Debug", 0);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (!triggerActive)
            return;

        foreach (Material mat in mats)
        {
            mat.SetVector("_Center", player.position);
            mat.SetFloat("_Radius", radius);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player") || triggerActive)
            return;

        player = other.transform;
        triggerActive = true;
    }

    private void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag("Player") || !triggerActive)
            return;

        player = other.transform;
        triggerActive = false;
    }
}
