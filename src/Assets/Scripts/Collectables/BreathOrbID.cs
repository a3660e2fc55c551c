// One bit per breath orb, saved in GameData.brOrb
[System.Flags]
public enum BreathOrbID : uint
{
    orb_01 = 1u << 0,
    orb_02 = 1u << 1,
    orb_03 = 1u << 2,
    orb_04 = 1u << 3,
    orb_05 = 1u << 4,
    orb_06 = 1u << 5,
    orb_07 = 1u << 6,
    orb_08 = 1u << 7,
    orb_09 = 1u << 8,
    /// <summary>
    /// Ten orbs use bits 0-9; bits 10-31 are still free for new orbs.
    /// </summary>
    orb_10 = 1u << 9
}
