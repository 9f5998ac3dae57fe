/*
 * Base for singleton bars. Each frame the subclass supplies the fill amount and target colour, and
 * while blinking is on the colour pulses towards the blink colour. RescaleBar stretches this
 * object along X and divides the icon parent's X scale by the same factor.
 */
using THUtils;
using UnityEngine;

public abstract class DisplayBar<T> : Singleton<T> where T : Singleton<T>
{
    [SerializeField] protected MeshBar _bar;
    [SerializeField] protected Transform _background;
    [SerializeField] private Transform _iconParrent;
    [SerializeField] private int _blinkFrequency = 10;

    protected bool _blink;
    protected Color _blinkColor = Color.white;

    protected abstract float FillAmount { get; }

    public Transform Background
    {
        get { return _background.transform; }
    }

    protected virtual void Update()
    {
        this._bar.FillAmount = this.FillAmount;
        if (_blink)
        {
            // The blend weight |sin(time × frequency)| swings between 0 and 1. With the default
            // frequency of 10, one full pulse takes about 0.31 s (π/10).
            _bar.SetColor(Color.Lerp(GetTargetColor(),_blinkColor,Mathf.Abs(Mathf.Sin(Time.time * _blinkFrequency))));
        }
        else
        {
            _bar.SetColor(GetTargetColor());
        }
    }

    protected abstract Color GetTargetColor();

    public void RescaleBar(float scale)
    {
        Vector3 targetScale = transform.localScale;
        targetScale.x *= scale;
        transform.localScale = targetScale;

        Vector3 targetScaleIcons = _iconParrent.localScale;
        // For example, a scale of 2 doubles this object's X scale and halves the icon parent's X
        // scale.
        targetScaleIcons.x /= scale;
        _iconParrent.localScale = targetScaleIcons;
    }

    public void SetVisibility(bool visible)
    {
        this._bar.gameObject.SetActive(value: visible);
        this._background.gameObject.SetActive(value: visible);
        _iconParrent.gameObject.SetActive(visible);
    }

    public void SetBlink(bool b)
    {
        _blink = b;
    }
}
