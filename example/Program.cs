using UnityEngine;

public static class Program
{
    public static int Main()
    {
        Level level = Level.Build(0);
        level.Ground(new Vector3(5, -.5f, 0), new Vector3(20, 1, 6));
        Host.Run(1f);
        System.Console.WriteLine(level.player.currentState + " " + level.player.transform.position);
        return 0;
    }
}
