/*
 * Fades a CanvasGroup on the same object to opaque or transparent over one second, leaving
 * activity and interactability untouched.
 */
using DG.Tweening;
using THUtils;
using UnityEngine;

public abstract class PopupPanel<T> : Singleton<T> where T : Singleton<T>
{
    private CanvasGroup _canvasGroup;

    protected override void Awake()
    {
        base.Awake();
        _canvasGroup = GetComponent<CanvasGroup>();
    }

    public virtual void Show()
    {
        _canvasGroup.DOFade(1, 1f);
    }

    public virtual void Hide()
    {
        _canvasGroup.DOFade(0, 1f);
    }
}
