using DG.Tweening;
using UnityEngine;

/// <summary>
/// The bomb's defuse ring: a renderer whose material shows the filled part of the circle.
/// </summary>
public class CircularBar : MonoBehaviour
{
    [SerializeField] private Renderer _renderer;
    [SerializeField] private string _fillProperty = "_FillAmount";
    [SerializeField] private float _flashDuration = 5f;
    [SerializeField] private int _flashCount = 10;

    private float _fillAmount;

    private Renderer Renderer
    {
        get { return _renderer != null ? _renderer : (_renderer = GetComponent<Renderer>()); }
    }

    public float FillAmount
    {
        get { return _fillAmount; }
        set
        {
            _fillAmount = value;
            Renderer.material.SetFloat(_fillProperty, value);
        }
    }

    /// <summary>
    /// Blinks the ring _flashCount times over _flashDuration; an even number of yoyo loops ends at
    /// full alpha again.
    /// </summary>
    public void FlashWarning()
    {
        Renderer.material.DOFade(0f, _flashDuration / (_flashCount * 2)).SetLoops(_flashCount * 2, LoopType.Yoyo);
    }

    public void SetMaterial(Material material)
    {
        Renderer.material = material;
        FillAmount = _fillAmount;
    }
}
