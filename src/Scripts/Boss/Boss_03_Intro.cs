/*
 * Drives the scripted scene that introduces the third boss. StartDialogue places the player at a
 * set spot, makes its controller kinematic, sets HidePlayer, and starts a camera shot and the
 * dialogue. SentenceCallback reacts to marker strings from the dialogue: it switches cameras,
 * fades the vortex in and starts the bag animation. When the dialogue ends, DialogueCallback
 * returns player control, stops the bag coroutine and starts the reply dialogue. Fades share the
 * co_fade handle and the bag motion runs in co_bag, so each can be cancelled or replaced.
 */
using System;
using System.Collections;
using UnityEngine;

public class Boss_03_Intro : MonoBehaviour
{
    [SerializeField] private float fadeTime = 1.5f;
    [SerializeField] private DialogueRoot dialogueRoot = default;
    [SerializeField] private DialogueRoot raccooReply = default;
    [SerializeField] private CameraPoint startCamera = default;
    [SerializeField] private CameraPoint greatCamera = default;
    [SerializeField] private CameraPoint bagCamera = default;
    [SerializeField] private Material vortexMaterial = default;
    [SerializeField] private ParticleSystem fx_vortex = default;
    [SerializeField] private GameObject vortexMesh = default;
    [SerializeField] private Transform bag = default;
    [SerializeField] private float bag_high = 0.7f;
    [SerializeField] private float bag_amplitude = 0.2f;
    [SerializeField] private float bag_speed = 1.0f;
    [SerializeField] private Transform player = default;
    [SerializeField] private Transform playerPosition = default;
    [FMODUnity.EventRef, SerializeField] private string sfx_boss03Impact = "";

    private Coroutine co_fade = null;
    private Coroutine co_bag = null;
    /// <summary>
    /// Captured in Start so RestoreBag can return the bag to where it began after BagAnimation has
    /// moved it.
    /// </summary>
    private Vector3 bagInitPosition = default;

    #region API

    void Start ()
    {
        bagInitPosition = bag.position;
        // The vortex mesh stays inactive until a fade toward 1 turns it on.
        vortexMesh.SetActive(false);
    }

    public void RestoreBag()
    {
        bag.position = bagInitPosition;
        bag.gameObject.SetActive(true);
    }

    public void StartDialogue()
    {
        startCamera.StartShot();
        DialogueManager.main.StartDialogue(dialogueRoot, DialogueCallback, true, SentenceCallback);
        Singleton<GameMaster>.main.HidePlayer = true;
        player.GetComponent<SeventhController>().isKinematic = true;
        player.transform.position = playerPosition.position;
        player.transform.rotation = Quaternion.identity;
    }

    void SentenceCallback (string value)
    {
        if(value.Equals("great_in"))
        {
            CameraSystemManager.main.GetActiveCamera().EndShot(true);
            greatCamera.StartShot();
            SetVortexOpacity(1);

            FMODUnity.RuntimeManager.PlayOneShot(sfx_boss03Impact, transform.position);
            return;
        }

        if(value.Equals("great_out"))
        {
            greatCamera.EndShot(false);
            fx_vortex.Play();
            return;
        }

        if(value.Equals("bag_close"))
        {
            CameraSystemManager.main.GetActiveCamera().EndShot(true);
            bagCamera.StartShot();
            co_bag = StartCoroutine(BagAnimation());
            return;
        }

        if(value.Equals("panorama"))
        {
            bagCamera.EndShot(false);
            return;
        }
    }

    void DialogueCallback ()
    {
        player.GetComponent<SeventhController>().isKinematic = false;
        Singleton<GameMaster>.main.HidePlayer = false;
        CameraSystemManager.main.GetActiveCamera().EndShot(true);
        // The bag stops moving here and keeps the last waving pose it reached.
        if(co_bag != null) StopCoroutine(co_bag);
        DialogueManager.main.StartDialogue(raccooReply, null, true);
    }

    public void SetVortexOpacity (int to)
    {
        // Only one fade runs at a time. A new call cancels the old fade and starts from whatever
        // opacity had been reached.
        if(co_fade != null) StopCoroutine(co_fade);
        co_fade = StartCoroutine(FadeTo(to));
    }

    #endregion

    /// <summary>
    /// Opacity moves linearly from its current value to the target over fadeTime seconds; with
    /// fadeTime 1.5 at 60 fps, t grows by about 0.011 per frame. The line after the loop sets the
    /// exact target, since t stops at or past 1.
    /// </summary>
    IEnumerator FadeTo (int to)
    {
        if(to == 1) vortexMesh.SetActive(true);
        float t = 0;
        float init = vortexMaterial.GetFloat("_Opacity");

        while(t < 1)
        {
            vortexMaterial.SetFloat("_Opacity", Mathf.Lerp(init, to, t));
            t += Time.deltaTime / fadeTime;
            yield return null;
        }

        vortexMaterial.SetFloat("_Opacity", to);
        if(to == 0) vortexMesh.SetActive(false);
    }

    /// <summary>
    /// For 1.5 seconds the bag eases up by bag_high while blending into the waving pose. After that
    /// it waves around the raised point every frame until co_bag is stopped.
    /// </summary>
    IEnumerator BagAnimation ()
    {
        float t = 0;
        Vector3 p0 = bag.localPosition;
        Vector3 p1 = p0 + Vector3.up * bag_high;
        Quaternion q0 = bag.localRotation;

        while(t < 1)
        {
            bag.localPosition = Vector3.Lerp(p0, p1 + GetWavingMove(bag_speed, bag_amplitude, .06f, 0f), Mathf.SmoothStep(0, 1, t));
            bag.localRotation = Quaternion.Lerp(q0, GetWavingRotation(), t);

            t += Time.deltaTime / 1.5f;
            yield return null;
        }

        while(true)
        {
            bag.localPosition = p1 + GetWavingMove(bag_speed, bag_amplitude, .06f, 0f);
            bag.localRotation =  GetWavingRotation();
            yield return null;
        }
    }

    /// <summary>
    /// Returns a sideways sine offset and a vertical cosine offset at the same speed. With zPhase 0
    /// the bag traces an ellipse with half-width xAmp and half-height yAmp.
    /// </summary>
    Vector3 GetWavingMove (float speed, float xAmp, float yAmp, float zPhase)
    {
        float width_x = Mathf.Sin(Time.time * speed) * xAmp;
        float height_y = Mathf.Cos(Time.time * speed + zPhase) * yAmp;

        return new Vector3 (width_x, height_y, 0);
    }

    /// <summary>
    /// Rolls about Z by up to 7 degrees either way; the rate of 2.8 gives a period of about 2.24
    /// seconds.
    /// </summary>
    Quaternion GetWavingRotation ()
    {
        float speed = (Time.time + 3f) * 2.8f;
        float amp = 7;
        float z = Mathf.Sin(speed) * amp;

        return Quaternion.Euler(0, 0, z);
    }
}
