/// <summary>
/// Empty interface that declares no members, so it works only as a type marker.
/// </summary>
public interface IButtonInteractable
{
}
