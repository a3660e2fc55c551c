/// <summary>
/// Four kinds of power-up, numbered from zero in declaration order.
/// </summary>
public enum PowerUpKind
{
    vision,
    invincibility,
    doubleJump,
    iceShoes
}
