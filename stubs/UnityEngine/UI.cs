// Stand-in for Unity's uGUI (UnityEngine.UI): Text, Image and Graphic keep what is set on them (nothing is drawn);
// Selectable, Button and Dropdown select through the current EventSystem and take submits.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        Color m_Color = Color.white;

        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        Sprite m_Sprite;
        float m_FillAmount = 1f;

        public Sprite sprite
        {
            get => m_Sprite;
            set => m_Sprite = value;
        }

        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = Mathf.Clamp01(value);
        }
    }

    public class Text : MaskableGraphic
    {
        string m_Text = "";

        public virtual string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white,
            highlightedColor = new Color(245f / 255f, 245f / 255f, 245f / 255f, 1f)
        };
    }

    public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler
    {
        ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        Graphic m_TargetGraphic;
        bool m_Interactable = true;

        public ColorBlock colors
        {
            get => m_Colors;
            set => m_Colors = value;
        }

        public Graphic targetGraphic
        {
            get => m_TargetGraphic;
            set => m_TargetGraphic = value;
        }

        public bool interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }

        // Makes this the selected object of the current EventSystem (which sends OnDeselect/OnSelect).
        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting)
                return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        /// <summary>
        /// Empty in this stub, so selection changes no colors; Unity's Selectable updates its
        /// selection state and color transition on select and deselect.
        /// </summary>
        public virtual void OnSelect(BaseEventData eventData) { }

        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable, ISubmitHandler
    {
        ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get => m_OnClick;
            set => m_OnClick = value;
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            // Only the click is raised here; Unity also plays the pressed transition and counts
            // parent CanvasGroups when deciding interactability.
            if (isActiveAndEnabled && interactable)
                m_OnClick.Invoke();
        }

        [System.Serializable]
        public class ButtonClickedEvent : UnityEvent { }
    }

    public class Dropdown : Selectable
    {
        // Closes the open option list; the stand-in never opens one, so there is nothing to close.
        public void Hide() { }
    }
}
