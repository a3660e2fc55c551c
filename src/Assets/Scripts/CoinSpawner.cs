/*
 * Spawns a ring of coins and, optionally, healers around this object, all created hidden at start
 * and later shown or reset. Start builds the pools: one coin per slot, one healer per slot when
 * canSpawnHealer is set, and one launch impulse per slot. SpawnCoinsAndHealers shows each slot as
 * either its healer or its coin, weighted by the spawn kind and the player's health. ResetSpawner
 * hides everything again and puts each object back in its slot, so the spawner can fire again
 * after a reload.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

public class CoinSpawner : MonoBehaviour
{
    /// <summary>
    /// The numbers are the values stored for the serialized field. Coins never get a healer chance,
    /// because no switch case sets one for them.
    /// </summary>
    private enum SpawnKind
    {
        coins = 0,
        coinsAndHealers = 1,
        healers = 2
    }

    [SerializeField]
    private SpawnKind kind = SpawnKind.coinsAndHealers;

    [SerializeField]
    private GameObject coinPrefab = null;
    [SerializeField]
    private GameObject healerPrefab = null;

    [SerializeField]
    private Vector3 impulseForce = new Vector3(0, 4.5f, 1);

    /// <summary>
    /// This is the number of slots in the ring; every pool and the impulse list hold one entry per
    /// slot.
    /// </summary>
    public int coinQuantity = 1;
    [SerializeField]
    private int healerQuantity = 0;
    public float radius = 1;

    [SerializeField]
    private float healerProbability = 0.5f;
    [SerializeField]
    private float normalHealerProbability = 0.15f;
    public bool canSpawnHealer;

    /// <summary>
    /// These three lists are parallel. Index i is the same ring slot in each, and each list is
    /// filled once, in Start.
    /// </summary>
    List<GameObject> hiddenCoins = new List<GameObject>();
    List<GameObject> hiddenHealers = new List<GameObject>();
    List<Vector3> impulses = new List<Vector3>();

    private void Start()
    {
        hiddenCoins.Clear();
        hiddenHealers.Clear();
        impulses.Clear();

        // With 4 coins this gives 90°, so the slots sit at transform.right and then turn by a
        // quarter around the up axis each time.
        float angle = 360f / coinQuantity;

        Vector3 respawnPosition = transform.right;
        for (int i = 0; i < coinQuantity; i++)
        {
            respawnPosition = Quaternion.AngleAxis(angle * i, Vector3.up) *
                transform.right;

            var c = Instantiate(coinPrefab, transform);
            c.SetActive(false);
            // A single coin sits at the spawner's centre rather than on the ring.
            c.transform.position = coinQuantity == 1 ? transform.position: 
                transform.position + respawnPosition * radius;
            hiddenCoins.Add(c);

            if (canSpawnHealer)
            {
                var h = Instantiate(healerPrefab, transform);
                h.SetActive(false);
                // A healer uses the same slot as its coin, raised 0.6 units above it.
                h.transform.position = coinQuantity == 1 ? transform.position + Vector3.up * 0.6f:
                    transform.position + respawnPosition * radius + Vector3.up * 0.6f;
                hiddenHealers.Add(h);
            }

            // The impulse is expressed in a frame that faces outward from the slot. The default
            // (0, 4.5, 1) therefore launches the coin 4.5 up and 1 outward from the centre.
            impulses.Add(Quaternion.LookRotation(respawnPosition) * impulseForce);
        }
    }

    public void ResetSpawner()
    {
        float angle = 360f / coinQuantity;

        Vector3 respawnPosition = transform.right;
        // Each step turns the direction by one slot angle, which reproduces the positions Start
        // gave. The coin's motion and rotation are also cleared so a later spawn starts from rest.
        foreach (GameObject obj in hiddenCoins)
        {
            obj.GetComponent<IRestorable>().Restore();
            obj.GetComponent<Rigidbody>().velocity = obj.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
            obj.transform.rotation = Quaternion.identity;
            obj.transform.position = coinQuantity == 1 ? transform.position :
                    transform.position + respawnPosition * radius;
            
            obj.SetActive(false);
            respawnPosition = Quaternion.AngleAxis(angle, Vector3.up) *
                respawnPosition;
        }

        respawnPosition = transform.right;
        foreach (GameObject obj in hiddenHealers)
        {
            obj.GetComponent<IRestorable>().Restore();
            obj.SetActive(false);
            obj.transform.position = coinQuantity == 1 ? transform.position + Vector3.up * 0.6f :
                    transform.position + respawnPosition * radius + Vector3.up * 0.6f;
            respawnPosition = Quaternion.AngleAxis(angle, Vector3.up) *
                respawnPosition;
        }
    }

    public void SpawnCoins()
    {
        SpawnCoinsAndHealers();
    }

    /// <summary>
    /// This is also the path SpawnCoins takes. The spawn kind, not the method called, decides
    /// whether healers can appear.
    /// </summary>
    public void SpawnCoinsAndHealers()
    {
        if (GetComponent<Collider>() != null)
            GetComponent<Collider>().enabled = false;

        // A healerQuantity of 0 means there is no cap, so up to one healer per slot.
        int currentHealerQuantity = healerQuantity == 0 ? coinQuantity : healerQuantity;

        float chance = UnityEngine.Random.value;
        float playerHealth = GameMaster.main.Health;
        float spawnHealerChance = 0;
        switch (kind)
        {
            case SpawnKind.coinsAndHealers:
                // For coinsAndHealers, health below 2 uses healerProbability (0.5 by default) and
                // health below 4 uses normalHealerProbability (0.15). At 4 or more no healers
                // appear. For example, at health 3 a roll of 0.1 yields a healer.
                spawnHealerChance = playerHealth < 2 ?
                    healerProbability : playerHealth < 4 ? normalHealerProbability : 0;
                break;
            case SpawnKind.healers:
                spawnHealerChance = 1;
                break;
        }

        // With one slot the object only gets the vertical part of the impulse. This matches the
        // centred position Start gave it.
        if (hiddenCoins.Count == 1)
        {
            if (canSpawnHealer && chance < spawnHealerChance)
            {
                hiddenHealers[0].transform.rotation = Quaternion.identity;
                hiddenHealers[0].SetActive(true);
            } else
            {
                hiddenCoins[0].transform.rotation = Quaternion.identity;
                hiddenCoins[0].SetActive(true);
                hiddenCoins[0].GetComponent<Rigidbody>().AddForce(Vector3.up * impulseForce.y, ForceMode.Impulse);
            }
            return;
        }

        for (int i = 0; i < coinQuantity; i++)
        {
            if (canSpawnHealer && chance < spawnHealerChance && currentHealerQuantity > 0)
            {
                hiddenHealers[i].transform.rotation = Quaternion.identity;
                hiddenHealers[i].SetActive(true);
                currentHealerQuantity--;
            } else
            {
                hiddenCoins[i].transform.rotation = Quaternion.identity;
                hiddenCoins[i].SetActive(true);
                hiddenCoins[i].GetComponent<Rigidbody>().AddForce(impulses[i], ForceMode.Impulse);
            }

            // The roll is redrawn for each slot, so every slot decides on its own until the healer
            // cap runs out.
            chance = UnityEngine.Random.value;
        }
    }
}
