/*
 * Chest interactable that shows how many sacis the player has found. Starting the interaction
 * freezes the player, fills and shows the counter panel, starts a camera shot, refreshes the chest
 * contents and opens the cover over the first half of openCurve. Ending it reverses each step and
 * closes the cover over the second half. The contents are either up to three single models or a
 * mount raised with the count.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

using FMODUnity;

public class SacisHomeCounter : ButtonInteractable
{
    [Header("•Camera")]
    [SerializeField] CameraPoint cameraPoint;
    [SerializeField] GameObject panel;
    [SerializeField] Text sacisCounter;

    [Header("•Chest Configuration")]
    [SerializeField] Transform cover;
    /// <summary>
    /// Curve values are used, negated, as degrees of cover tilt about x.
    /// </summary>
    [SerializeField] AnimationCurve openCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
    [SerializeField] float openTime = 1;
    [SerializeField] float closeTime = 1;
    [SerializeField] GameObject saci0001, saci0010, saci0100, saciMount;
    [SerializeField] Vector2 saciMountYPosition = new Vector2(-0.5f, 0);
    [SerializeField] int totalSacis = 38;
    [SerializeField] ParticleSystem fx_closeChestParticles;

    [Header("•FXs")]
    [SerializeField, EventRef]
    string sfx_openChest = "";
    [SerializeField, EventRef]
    string sfx_closeChest = "";

    bool isActive;

    Coroutine coverCo;

    bool showTotal;
    int sacisFound;

    // Start is called before the first frame update
    IEnumerator Start()
    {
        yield return null;
        yield return null;

        panel.SetActive(false);
        cover.localRotation = Quaternion.identity;

        SetupSacis();
    }

    void SetupSacis()
    {
        // Counts set bits in both saved masks, one bit per found saci.
        sacisFound = Utils.BitCount(Singleton<GameMaster>.main.LocalGameData.gnomes) + Utils.BitCount(Singleton<GameMaster>.main.LocalGameData.gnomes2);

        // Below 8, the binary digits of the count pick models: 5 (101) shows saci0001 and
        // saci0100.
        if (sacisFound < 8)
        {
            saciMount.SetActive(false);
            saci0001.SetActive((sacisFound & 1) != 0);
            saci0010.SetActive((sacisFound & 2) != 0);
            saci0100.SetActive((sacisFound & 4) != 0);

            return;
        }

        saciMount.SetActive(true);

        var v = saciMount.transform.localPosition;
        // For example, 22 found of 38 gives (22 - 7) / 31 ≈ 0.48, so y ≈ -0.26 with the default
        // range; Lerp clamps at 38 and above.
        v.y = Mathf.Lerp(saciMountYPosition.x, saciMountYPosition.y, (sacisFound - 7f) / (totalSacis - 7f));
        saciMount.transform.localPosition = v;
    }

    public override void ButtonStartInteraction()
    {
        base.ButtonStartInteraction();

        Singleton<GameMaster>.main.StaticPlayer = true;
        // For example, 5 found shows 05/38 when showTotal is set, otherwise 05/ ?.
        string total = showTotal ? totalSacis.ToString("/00") : "/ ?";

        sacisCounter.text = sacisFound.ToString("00") + total;

        panel.SetActive(true);

        cameraPoint.StartShot();

        isActive = true;

        SetupSacis();

        if (coverCo != null)
        {
            StopCoroutine(coverCo);
        }

        coverCo = StartCoroutine(OpenCover());
    }

    public override void ButtonEndInteraction()
    {
        cameraPoint.EndShot(false);

        MenuUtils.AnimExit(panel);

        Singleton<GameMaster>.main.StaticPlayer = false;
        isActive = false;

        base.ButtonEndInteraction();

        if (coverCo != null)
        {
            StopCoroutine(coverCo);
        }

        coverCo = StartCoroutine(CloseChest());
    }

    // OPEN CHEST --------------------------------------------------------------------------------------

    IEnumerator OpenCover()
    {
        float t = 0;

        RuntimeManager.PlayOneShot(sfx_openChest, transform.position);

        // t gains deltaTime / openTime each frame, so reaching 0.5 takes half of openTime.
        while (t < 0.5f)
        {
            cover.localRotation = Quaternion.Euler(-openCurve.Evaluate(t), 0, 0);
            t += Time.deltaTime / openTime;
            yield return null;
        }

        t = 0.5f;
        cover.localRotation = Quaternion.Euler(-openCurve.Evaluate(t), 0, 0);
    }

    // CLOSE CHEST --------------------------------------------------------------------------------------
    IEnumerator CloseChest()
    {
        RuntimeManager.PlayOneShot(sfx_closeChest, transform.position);
        fx_closeChestParticles.Play();

        // Starts where the opening stopped, at the middle of the curve.
        float t = 0.5f;

        while (t < 1)
        {
            cover.localRotation = Quaternion.Euler(-openCurve.Evaluate(t), 0, 0);
            t += Time.deltaTime / closeTime;
            yield return null;
        }

        // Ends at identity rather than at the curve's end value.
        cover.localRotation = Quaternion.identity;
    }
}
