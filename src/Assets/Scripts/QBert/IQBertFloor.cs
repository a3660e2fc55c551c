/// <summary>
/// Floor contract for QBertMaster: set master, finish, reset, and read state.
/// </summary>
public interface IQBertFloor
{
    void SetMaster(QBertMaster _master);
    void Finish();
    void ResetFloor(bool _state);
    bool GetState();
}
