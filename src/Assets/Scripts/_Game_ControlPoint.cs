/*
 * Tests the bits of boolToCheck against the saved gamebools_01 field and fires onTrueEvent or
 * onFalseEvent. The test runs at Awake, a few frames after Start, or only when Check is called
 * from outside. Check uses GameMaster's live data when it exists and otherwise loads the active
 * save slot. SaveBool sets the bits and saves.
 */
using UnityEngine;

public class ControlPoint : MonoBehaviour
{
    [Header("•Check")]
    [EnumFlag("Bool")] public GameBools01 boolToCheck;
    [SerializeField] private _Period checkWhen;

    enum _Period
    {
        /// <summary>
        /// remote means the test runs only when Check is called externally.
        /// </summary>
        remote,
        awake,
        start
    }

    [Header("•Events")]
    [SerializeField] private UnityEngine.Events.UnityEvent onTrueEvent;
    [SerializeField] private UnityEngine.Events.UnityEvent onFalseEvent;

    private void Awake()
    {
        if (checkWhen == _Period.awake)
            Check();
    }

    private System.Collections.IEnumerator Start()
    {
        //wait for managers
        yield return null;
        // Four frames pass in all before the start-time check.
        yield return null;
        yield return null;
        yield return null;

        if (checkWhen == _Period.start)
            Check();
    }

    public void Check()
    {
        if (GameMaster.main != null)
        {
            // Any bit shared with boolToCheck counts as true; for example, a value holding two
            // flags is true if either one is set.
            if ((GameMaster.main.LocalGameData.gamebools_01 & (uint)boolToCheck) > 0)
                onTrueEvent.Invoke();
            else
                onFalseEvent.Invoke();
            return;
        }

        // Without a GameMaster, the data is loaded straight from the active save slot.
        GameData data = SaveLoad.Load<GameData>(Utils.ActiveSaveSlot());

        if ((data.gamebools_01 & (uint)boolToCheck) > 0)
            onTrueEvent.Invoke();
        else
            onFalseEvent.Invoke();
    }

    public void SaveBool()
    {
        // ORs the bits in without clearing others, then writes the save.
        GameMaster.main.LocalGameData.gamebools_01 |= (uint)boolToCheck;
        GameMaster.main.SaveGameData();
    }
}
