/*
 * Base for singleton menu panels that fade a CanvasGroup in and out and report each change to
 * MenuManager. Show waits until CameraAbovePlayer reports IsAbovePlayer, then goes through
 * DelayExec with _fadeInDelay, then activates the group and fades it in, keeping it
 * non-interactable until the fade ends. Hide blocks input at once, fades out, deactivates the
 * group and tells MenuManager after _additionalMenuDisableDelay. An invisible raycast catcher
 * built in Awake is switched on with the panel to absorb clicks behind it.
 */
using THUtils;
using UnityEngine;
using DG.Tweening;
using RALVONO.Weapons;
using UnityEngine.Serialization;
using UnityEngine.UI;
using _BelsaLia.Scripts.UI;

public interface IMenuScreen
{
    bool NeedsPointer { get; }

    bool IsVisible { get; }

    void Show();

    void Hide();
}

public abstract class MenuScreen<T> : Singleton<T>, IMenuScreen where T : Singleton<T>
{
    [SerializeField]
    protected CanvasGroup _canvasGroup = null;

    [SerializeField]
    private float _fadeDuration;

    [SerializeField]
    private float _fadeInDelay = 0;

    /// <summary>
    /// Invisible sibling placed behind the panel; it is active only while the panel is shown.
    /// </summary>
    private RectTransform _raycastBackground = null;

    protected float _additionalMenuDisableDelay = 0f;

    public abstract bool NeedsPointer { get; }

    /// <summary>
    /// Turns true when Show's delayed step activates the group, and false only when Hide's fade-out
    /// tween completes.
    /// </summary>
    public bool IsVisible => _canvasGroup.gameObject.activeSelf;

    protected override void Awake()
    {
        base.Awake();

        _canvasGroup.gameObject.SetActive(false);
        // Scaling by 1000 and moving to first sibling makes the catcher cover the parent area
        // beneath the panel, so raycasts stop there.
        _raycastBackground = new GameObject("NonDrawingGraphic").AddComponent<RectTransform>();
        _raycastBackground.SetParent(_canvasGroup.transform.parent);
        _raycastBackground.transform.localPosition = Vector3.zero;
        _raycastBackground.localRotation = Quaternion.identity;
        _raycastBackground.localScale = Vector3.one * 1000;
        _raycastBackground.SetAsFirstSibling();
        NonDrawingGraphic graphic = _raycastBackground.gameObject.AddComponent<NonDrawingGraphic>();
        graphic.raycastTarget = true;
        _raycastBackground.gameObject.SetActive(false);

        LoadingManager.Instance.LoadingRequested += InstanceOnLoadingRequested;
    }

    private void InstanceOnLoadingRequested()
    {
        if(IsVisible)
            _canvasGroup.interactable = false;
    }
    

    
    public virtual void Show()
    {
        this.DelayUntil(() => CameraAbovePlayer.Instance.IsAbovePlayer, () =>
        {
            this.DelayExec(_fadeInDelay, () =>
            {
                MenuManager.Instance.PanelEnabled(this, true);

                _canvasGroup.gameObject.SetActive(true);
                _canvasGroup.alpha = 0;
                _canvasGroup.interactable = false;
                _canvasGroup.DOFade(1, _fadeDuration).SetUpdate(true).OnComplete(() => _canvasGroup.interactable = true);

                OnShow();

                _raycastBackground.gameObject.SetActive(true);

            }, true, false);
        });
    }

    public virtual void Hide()
    {

        // Cleared before the fade starts so no click can land during the fade-out.
        _canvasGroup.interactable = false;

        OnHide();

        _canvasGroup.DOFade(0, _fadeDuration).SetUpdate(true).OnComplete(() =>
        {
            _canvasGroup.gameObject.SetActive(false);

            MenuManager.Instance.DelayExec(_additionalMenuDisableDelay, () =>
            {
                MenuManager.Instance.PanelDisabled(this);
            }, false);
        });
        _raycastBackground.gameObject.SetActive(false);
    }

    protected virtual void OnHide()
    {
    }

    protected virtual void OnShow()
    {
    }
}
