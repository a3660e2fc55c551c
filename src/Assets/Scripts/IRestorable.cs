// Puts the object back as it was at the last checkpoint
public interface IRestorable
{
    void Restore();
}
