/*
 * Fills one achievement row in the UI from the values passed to SetupAchievement; hidden rows show
 * only the hidden group and return before any text, icon or progress is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class SteamAchievementObject : MonoBehaviour
{
    [SerializeField] private Image a_icon;
    [SerializeField] private Text a_name;
    [SerializeField] private Text a_desc;
    [SerializeField] private Image a_bg;
    [SerializeField] private Gradient a_grad = new Gradient();
    [SerializeField] private Image a_progressBar;

    [SerializeField] private GameObject a_progressBarObject;
    
    [SerializeField] private GameObject a_infoGroup;
    [SerializeField] private GameObject a_hiddenGroup;

    public void SetupAchievement(Texture2D _icon, string _name, string _desc, bool _achieved, float _progress, bool isHidden = false)
    {
        a_infoGroup.SetActive(!isHidden);
        a_hiddenGroup.SetActive(isHidden);

        // The background takes the gradient's end colour when achieved and its start colour
        // otherwise, hidden rows included.
        a_bg.color = a_grad.Evaluate(_achieved?1:0);
        
        if (isHidden)
            return;

        a_name.text = _name;
        a_desc.text = _desc;

        //Icon
        if(_icon != null)
        {
            // Builds a sprite covering the whole texture with a centred pivot and 100 pixels per
            // unit.
            a_icon.sprite = Sprite.Create(_icon, new Rect(0.0f, 0.0f, _icon.width, _icon.height), new Vector2(0.5f, 0.5f), 100f);
        }
        //Progress
        if(_progress < 0)
        {
            a_progressBarObject.SetActive(false);
        }else{
            a_progressBar.fillAmount = _progress;
        }

    }
}
