// One bit per saci statue of the second pack, saved in GameData.gnomes2;
// the name is a 5-character prefix and the saci's number (SacisBookFrame shows it)
[System.Flags]
public enum Gnome2ID : uint
{
    saci_33 = 1u << 0,
    saci_34 = 1u << 1,
    saci_35 = 1u << 2,
    saci_36 = 1u << 3,
    saci_37 = 1u << 4,
    saci_38 = 1u << 5
}
