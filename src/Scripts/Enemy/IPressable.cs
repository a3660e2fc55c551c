// Receives the ground pound of attackOwner; true when the pound hit it
public interface IPressable
{
    bool Press(IKillable attackOwner);
}
