/*
 * Singleton cursor that shows or hides by toggling its own GameObject, mirrors that state in
 * Shown, and exposes a reticle Transform.
 */
using UnityEngine;

public class UiCursor : THUtils.Singleton<UiCursor>
{
    private bool _shown;

    [SerializeField]
    private Transform _rectileTransform = null;
    public bool Shown => _shown;

    public Transform ReticleTransform => _rectileTransform;

    void Start()
    {
    }

    public void Show()
    {
        _shown = true;
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        _shown = false;
        gameObject.SetActive(false);

    }
}
