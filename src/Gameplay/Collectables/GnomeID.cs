// One bit per saci statue of the first pack, saved in GameData.gnomes;
// the name is a 5-character prefix and the saci's number (SacisBookFrame shows it)
[System.Flags]
public enum GnomeID : uint
{
    saci_01 = 1u << 0,
    saci_02 = 1u << 1,
    saci_03 = 1u << 2,
    saci_04 = 1u << 3,
    saci_05 = 1u << 4,
    saci_06 = 1u << 5,
    saci_07 = 1u << 6,
    saci_08 = 1u << 7,
    saci_09 = 1u << 8,
    saci_10 = 1u << 9,
    saci_11 = 1u << 10,
    saci_12 = 1u << 11,
    saci_13 = 1u << 12,
    saci_14 = 1u << 13,
    saci_15 = 1u << 14,
    saci_16 = 1u << 15,
    saci_17 = 1u << 16,
    saci_18 = 1u << 17,
    saci_19 = 1u << 18,
    saci_20 = 1u << 19,
    saci_21 = 1u << 20,
    saci_22 = 1u << 21,
    saci_23 = 1u << 22,
    saci_24 = 1u << 23,
    saci_25 = 1u << 24,
    saci_26 = 1u << 25,
    saci_27 = 1u << 26,
    saci_28 = 1u << 27,
    saci_29 = 1u << 28,
    saci_30 = 1u << 29,
    saci_31 = 1u << 30,
    saci_32 = 1u << 31
}
