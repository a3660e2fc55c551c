// Kinds of objects and attacks; fields hold masks of them (receiveDamageFrom, interactWith, acceptedObjects...)
[System.Flags]
public enum ObjectKind
{
    enemy = 1 << 0,
    mushroom = 1 << 1,
    counterAttack = 1 << 2,
    crystalWhite = 1 << 3,
    crystalBlack = 1 << 4
}
