/*
 * Plays FMOD Studio sound events for pickups, healing, the breath bar, power-ups and the end of a
 * game, each through a public method that fires an event path set in the inspector. Most methods
 * use PlayOneShot, which creates a fire-and-forget instance; the water splash plays at a given
 * world position. The breath bar unit sound instead uses one persistent instance, created in Start
 * and released in OnDestroy. Its "damage" parameter is set before each start to pick a normal tick
 * (0) or a damage tick (1), so those two methods need Start to have run first.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;
using FMOD;

public class MasterSFX : MonoBehaviour
{
    [Header("FMOD Configuration")]
    [EventRef, SerializeField]
    private string coinSfx = default;

    [EventRef, SerializeField]
    private string healSfx = default, healFullSfx = default;

    [EventRef, SerializeField]
    private string gameOverSfx = default, victorySfx = default;

    [EventRef, SerializeField]
    private string foundDiarySfx = default, foundPieceSfx = default, revealPieceSfx = default;

    [EventRef, SerializeField]
    private string waterSplashSfx = default;

    [EventRef, SerializeField]
    private string breathbarUnitSfx = default;
    /// <summary>
    /// Single instance reused by both breath bar methods instead of a new one-shot per call.
    /// </summary>
    private EventInstance e_breathUnit;
    private ParameterInstance p_breathDamage;

    [EventRef, SerializeField]
    private string breathbarRecoverSfx = default, breathbarIncrementSfx = default;

    [EventRef, SerializeField]
    private string airBubbleSfx = default;

    [EventRef, SerializeField]
    private string powerup_VisionSfx = default;

    [EventRef, SerializeField]
    private string pruSeedPickup = default;

    private void Start()
    {
        e_breathUnit = RuntimeManager.CreateInstance(breathbarUnitSfx);
        // Caches the parameter handle once so each play only has to call setValue on it.
        e_breathUnit.getParameter("damage", out p_breathDamage);
    }

    private void OnDestroy()
    {
        // Stopped immediately and then released, because this instance was created by hand and is
        // not freed the way one-shots are.
        e_breathUnit.stop(STOP_MODE.IMMEDIATE);
        e_breathUnit.release();
    }

    public void PlayCoin()
    {
        PlayFmodEvent(coinSfx);
    }

    public void PlayHeal()
    {
        PlayFmodEvent(healSfx);
    }

    public void PlayHealFull()
    {
        PlayFmodEvent(healFullSfx);
    }

    public void PlayFoundDiaryPage()
    {
        PlayFmodEvent(foundDiarySfx);
    }

    public void PlayFoundItem()
    {
        PlayFmodEvent(foundPieceSfx);
    }

    public void PlayRevealPiece()
    {
        PlayFmodEvent(revealPieceSfx);
    }

    public void PlayWaterSplash(Vector3 worldPosition)
    {
        RuntimeManager.PlayOneShot(waterSplashSfx, worldPosition);
    }

    public void PlayBreathBarUnit()
    {
        // Zero selects the normal tick; PlayBreathBarDamage sets 1 on the same instance for the
        // damage variant.
        p_breathDamage.setValue(0f);
        e_breathUnit.start();
    }

    public void PlayBreathBarDamage()
    {
        p_breathDamage.setValue(1f);
        e_breathUnit.start();
    }

    public void PlayBreathBarRecover()
    {
        PlayFmodEvent(breathbarRecoverSfx);
    }

    public void PlayBreathBarIncrement()
    {
        PlayFmodEvent(breathbarIncrementSfx);
    }

    public void PlayAirBubble()
    {
        PlayFmodEvent(airBubbleSfx);
    }

    public void PlayPowerUpVision()
    {
        PlayFmodEvent(powerup_VisionSfx);
    }

    public void PlayPruSeed()
    {
        PlayFmodEvent(pruSeedPickup);
    }

    public void PlayVictory()
    {
        RuntimeManager.PlayOneShot(victorySfx);
    }

    public void PlayGameOver()
    {
        RuntimeManager.PlayOneShot(gameOverSfx);
    }

    private void PlayFmodEvent(string e)
    {
        RuntimeManager.PlayOneShot(e);
    }
}
