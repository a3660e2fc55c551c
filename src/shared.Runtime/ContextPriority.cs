// Priorities for ContextControl.Add: the prompt of highest priority is shown on its button
public static class ContextPriority
{
    public const int Medium = 1;
    public const int High = 2;
    public const int Highest = 3;
}
