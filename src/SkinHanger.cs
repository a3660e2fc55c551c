/*
 * Tags a display object with a SkinID and orders hangers by indexPosition through IComparable, so
 * sorting a list arranges them by that position; a null comparand sorts before this hanger.
 */
using System;
using UnityEngine;

public class SkinHanger : MonoBehaviour, IComparable
{
    
    public SkinID id;

    public int indexPosition;

    [HideInInspector]
    public int skinIndex;

    #region IComparable Implementation
    public int CompareTo(object obj)
    {
        if (obj == null) return 1;
        
        SkinHanger otherSkinHanger = (SkinHanger)obj;
        if (otherSkinHanger != null)
            return this.indexPosition.CompareTo(otherSkinHanger.indexPosition);
        else
            return 1;
    }
    #endregion
}
