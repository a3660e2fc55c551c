// The object an enemy leaves behind when it dies
public interface IResidual
{
    /// <summary>
    /// Takes no arguments, so each implementer gathers whatever state it needs.
    /// </summary>
    void ConfigureResidual();
}
