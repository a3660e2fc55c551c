/*
 * Inspector entry for one saci picture; CompareTo orders entries by index, so List.Sort in
 * UISacisBook lays the frames out in that order.
 */
using UnityEngine;

[System.Serializable]
public class SaciFrame : System.IComparable
{
    public GnomeID saciID;
    public Gnome2ID saciID2;
    public Sprite saciPicture;
    public int index;

    public int CompareTo(object obj)
    {
        if (obj == null) return 1;

        SaciFrame otherData = (SaciFrame)obj;

        if (otherData != null)
            return index.CompareTo(otherData.index);
        else
            return 1;
    }
}
