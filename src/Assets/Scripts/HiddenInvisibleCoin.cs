/*
 * Holds an invisible coin that is revealed once, when the player leaves this trigger. The coin is
 * instantiated into a hidden container at start and launched upward on reveal. At each checkpoint
 * Restore is registered for reload only if the coin has not yet been found; Restore hides the
 * coin, resets it and re-arms the trigger.
 */
using FMODUnity;
using UnityEngine;

public class HiddenInvisibleCoin : MonoBehaviour, IRestorable
{
    [Header("Behaviour")]
    [SerializeField]
    private GameObject coinPrefab;
    [SerializeField]
    private float forceUp = 4;
    [SerializeField]
    private GameObject container;

    [Header("Effects")]
    [SerializeField]
    private ParticleSystem fxReveal;

    [Header("Sounds")]
    [EventRef]
    [SerializeField]
    private string sfx_CoinPop;

    private Rigidbody rb;
    private bool found;
    
    void Start()
    {
        // The prefab field is overwritten with the spawned instance, so from here on coinPrefab
        // refers to the coin in the scene.
        coinPrefab = Instantiate(coinPrefab, container.transform);
        coinPrefab.transform.localPosition = Vector3.zero;
        container.SetActive(false);

        rb = coinPrefab.GetComponent<Rigidbody>();

        CheckpointManager.main.CheckForActives += CheckState;
    }

    void OnTriggerExit(Collider other)
    {
        if (found)
            return;

        if (!other.CompareTag("Player")) return;
        // The found flag and the disabled collider together make the reveal fire only once until
        // Restore runs.
        found = true;

        GetComponent<Collider>().enabled = false;
        ShowCoin();
    }

    void ShowCoin()
    {
        container.SetActive(true);

        if (rb != null)
            rb.AddForce(Vector3.up * forceUp, ForceMode.Impulse);

        fxReveal.Play();
        RuntimeManager.PlayOneShot(sfx_CoinPop, transform.position);
    }

    void CheckState()
    {
        if (found)
            return;

        CheckpointManager.main.OnReload_Temporary += Restore;
    }

    public void Restore()
    {
        container.SetActive(false);
        coinPrefab.transform.localPosition = Vector3.zero;

        if (rb != null)
            rb.velocity = rb.angularVelocity = Vector3.zero;

        // Restore is passed on to the coin itself, which must have an IRestorable component.
        coinPrefab.GetComponent<IRestorable>().Restore();

        found = false;
        GetComponent<Collider>().enabled = true;
    }
}
