/*
 * Declares two inspector attributes: one stores a Type passed to its constructor, and the other
 * stores an optional enum name.
 */
using UnityEngine;
using System;

public class BitFlagAttribute : PropertyAttribute
{
    public Type propType;

    public BitFlagAttribute(Type aType)
    {
        propType = aType;
    }
}

public class EnumFlagAttribute : PropertyAttribute
{
    public string enumName;

    public EnumFlagAttribute() { }

    public EnumFlagAttribute(string name)
    {
        enumName = name;
    }
}
