/// <summary>
/// Contract for objects whose interaction is started by a single call.
/// </summary>
public interface IInteractable
{
    void StartInteraction();
}
