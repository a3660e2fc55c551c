/*
 * Describes one skin. SetSkinActive toggles its art object when one is present and, only when the
 * value is true, makes this skin SkinManager.activeSkin.
 */
using UnityEngine;

[System.Serializable]
public class Skin
{
    public string name = "skin_default";
    public SkinID id;
    public GameObject artObject;
    public bool hidePlayerBaseArt;
    public Material flickerMaterial;
    public void SetSkinActive (bool value)
    {
        if (artObject != null)
            artObject.SetActive (value);
        if (value)
            SkinManager.activeSkin = this;
    }
}
