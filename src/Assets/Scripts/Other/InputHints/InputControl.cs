/*
 * Lazily creates one shared Controls instance on the first read of current.
 */
using UnityEngine;

public class InputControl
{
    private static Controls controls;
    public static Controls current
    {
        get
        {
            if (controls == null)
                controls = new Controls();

            return controls;
        }
    }
}
