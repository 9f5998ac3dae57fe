/*
 * Shows a popup with the number of active bombs remaining, then hides it. Show writes the count,
 * fades the text meshes and the text box material in, and schedules Hide after the display plus
 * fade time. Hide fades everything out and deactivates the box once its fade ends. All tweens run
 * on independent update, unaffected by Time.timeScale.
 */
using DG.Tweening;
using THUtils;
using UnityEngine;

public class BombsLeftPopup : Singleton<BombsLeftPopup>
{
    [SerializeField]
    private TextMesh _timeMesh;

    [SerializeField]
    private TextMesh[] _additionalTexts;

    [SerializeField]
    private AnimationCurve _curve;

    [SerializeField]
    private MeshRenderer _textBoxRenderer;

    [SerializeField]
    private float _fadeDuration = 1f;

    [SerializeField]
    private float _displayDuration = 2f;

    void Start()
    {
        // Without a wave manager the whole popup is disabled; otherwise only the box starts
        // hidden.
        if (WaveManager.Instance == null)
        {
            gameObject.SetActive(false);
        }
        else
        {
            _textBoxRenderer.gameObject.SetActive(false);
        }
    }

    private void Hide()
    {
        FadeText(_timeMesh, setVisible: false );

        for (int i = 0; i < _additionalTexts.Length; i++)
        {
            FadeText(_additionalTexts[i], setVisible: false );
        }

        // The box is deactivated only when its fade-out completes, so it stays visible while
        // fading.
        _textBoxRenderer
            .material
            .DOFade(0f, _fadeDuration)
            .SetUpdate(isIndependentUpdate: true)
            .OnComplete(() =>
            {
                _textBoxRenderer.gameObject.SetActive(false);
            });
    }

    public void Show()
    {
        _textBoxRenderer.gameObject.SetActive(true);
        
        // The count is read once per Show and does not update while displayed.
        _timeMesh.text = BombSpawner.Instance.ActiveBombsRemaining.ToString();

        FadeText(_timeMesh, setVisible: true );

        for (int i = 0; i < _additionalTexts.Length; i++)
        {
            FadeText(_additionalTexts[i], setVisible: true );
        }

        _textBoxRenderer
            .material
            .DOFade(1f, _fadeDuration)
            .SetUpdate(isIndependentUpdate: true);

        // With the defaults, Hide starts 3 seconds after Show (2 display plus 1 fade-in).
        this.DelayExec(
            _displayDuration + _fadeDuration,
            () =>
            {
                Hide();
            },
            false,
            false
        );

    }

    private void FadeText(TextMesh text, bool setVisible)
    {
        float targetAlpha = setVisible ? 1f : 0f;
        // Tweens only alpha, starting from the mesh's current color.
        DOTween.ToAlpha(() => text.color, delegate (Color value)
        {
            text.color = value;
        }, targetAlpha, _fadeDuration)
            .SetUpdate(isIndependentUpdate: true);
    }

}
