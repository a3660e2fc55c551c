// Tutorials already shown, saved in GameData.tutors
[System.Flags]
public enum Tutorials : uint
{
    tile = 1u << 4
}
