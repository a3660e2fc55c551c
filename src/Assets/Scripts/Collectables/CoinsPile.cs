/*
 * A coin pile collectable that sets playerShowsMiniature to false. A first pickup adds
 * coinsPileValue coins (100 by default), and a repeat pickup adds coinSingleValue (1 by default).
 */
using UnityEngine;

public class CoinsPile : Collectable
{
    [SerializeField] private CoinsPileID uniqueID;

    [Header("•Coins Configuration")]
    [SerializeField] private int coinsPileValue = 100;
    [SerializeField] private int coinSingleValue = 1;


    void Start()
    {
        kind = m_kind.coinspile;
        myID = (uint)uniqueID;
        playerShowsMiniature = false;
        Initialize();
    }


    public override void NewCollectableAction() {
        Singleton<GameMaster>.main.AddCoins(coinsPileValue);
    }

    public override void OldCollectableAction() {
        Singleton<GameMaster>.main.AddCoins(coinSingleValue);
    }
}
