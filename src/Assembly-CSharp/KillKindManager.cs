/*
 * Serializable entry tying a name and an ObjectKind flag mask to a color.
 */
using UnityEngine;

[System.Serializable]
public class ColorSet
{
    public string name;
    [BitFlag(typeof(ObjectKind))]
    public ObjectKind kind;
    public Color color = Color.white;
}
