// Stand-in for Unity's UI (UnityEngine.UI): graphics, text, buttons and sliders as state (no canvas is built or drawn).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color _color = Color.white;
        public bool raycastTarget = true;

        public virtual Color color { get => _color; set { _color = value; SetVerticesDirty(); } }

        // Unity fades the CanvasRenderer's alpha (not color); nothing is drawn here, so there is nothing to fade.
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { }

        // Nothing is rebuilt: there is no canvas to draw.
        public virtual void SetMaterialDirty() { }
        public virtual void SetVerticesDirty() { }
        protected virtual void OnPopulateMesh(VertexHelper vh) => vh.Clear();
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        float _fillAmount = 1;
        public float fillAmount { get => _fillAmount; set => _fillAmount = Mathf.Clamp(value, 0, 1); }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] string _text = "";
        public virtual string text { get => _text; set => _text = value ?? ""; }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;

        // Its own flag and every enabled CanvasGroup above it, as Unity checks.
        public virtual bool IsInteractable() => interactable && CanvasGroup.AllowsInteraction(gameObject);
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent _onClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => _onClick; set => _onClick = value; }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable()) _onClick.Invoke();
        }
    }

    public class Slider : Selectable
    {
        [SerializeField] float _maxValue = 1, _value;
        public float maxValue { get => _maxValue; set { _maxValue = value; this.value = _value; } }
        public float value { get => _value; set => _value = Mathf.Clamp(value, 0, _maxValue); }
    }

    public class LayoutElement : UIBehaviour { }

    // No vertices are ever added headless, so there is nothing to hold.
    public class VertexHelper
    {
        public void Clear() { }
    }
}
