/*
 * Runs the wave intro. Show fades in the wave label and extra renderers and plays a 3-2-1
 * countdown of texts and sounds. When the wave manager raises WaveStart, the label and renderers
 * fade out and, through a 0.1 s DelayExec, the intro text appears. Normal waves get a go text;
 * boss waves get a headline followed by a subline. Start subscribes to WaveStart and hides
 * everything, or disables this object when there is no wave manager.
 */
using DG.Tweening;
using ProceduralToolkit;
using System;
using System.Linq;
using THUtils;
using UnityEngine;
public class WaveIntro : THUtils.Singleton<WaveIntro>
{
    #region Fields
    [SerializeField]
    private float _duration = 3f;

    [SerializeField]
    private TextMesh _waveText;

    [SerializeField]
    private MeshRenderer[] _additionalRenderer;

    [SerializeField]
    private TextMesh[] _goText;

    [SerializeField]
    private TextMesh[] _bossText;

    [SerializeField]
    private TextMesh[] _bossTextSubline;


    [SerializeField]
    private TextMesh[] _countdown3Text;

    [SerializeField]
    private TextMesh[] _countdown2Text;

    [SerializeField]
    private TextMesh[] _countdown1Text;

    [SerializeField]
    private AudioClip _countdown3Sound;

    [SerializeField]
    private AudioClip _countdown2Sound;

    [SerializeField]
    private AudioClip _countdown1Sound;

    [SerializeField]
    private AudioClip _goSound;

    [SerializeField]
    private AnimationCurve _goFadeOut;

    [SerializeField]
    private AnimationCurve _goBossFadeOut;

    [SerializeField]
    private AnimationCurve _countdownFadeOut;
    #endregion 
    #region Unity
    private void Start()
    {
        if (WaveManager.Instance == null)
        {
            gameObject.SetActive(false);
            return;
        }
        WaveManager.Instance.WaveStart += InstanceOnWaveStart;
        _waveText.gameObject.SetActive(false);
        THUtils.UnityUtils.SetGameObjectActiveAll(_additionalRenderer, false);
        THUtils.UnityUtils.SetGameObjectActiveAll(_goText, false);
        THUtils.UnityUtils.SetGameObjectActiveAll(_countdown1Text, false);
        THUtils.UnityUtils.SetGameObjectActiveAll(_countdown2Text, false);
        THUtils.UnityUtils.SetGameObjectActiveAll(_countdown3Text, false);
        THUtils.UnityUtils.SetGameObjectActiveAll(_bossText, false);
        THUtils.UnityUtils.SetGameObjectActiveAll(_bossTextSubline, false);
    }
    #endregion
    #region Methods
    public void Show()
    {
        for (int i = 0; i < _additionalRenderer.Length; i++)
        {
            _additionalRenderer[i].gameObject.SetActive(true);

        }
        // Wave numbers are zero-based, so wave 0 shows as Wave 1.
        _waveText.text = "Wave " + (WaveManager.Instance.CurrentWave + 1);
        FadeText(_waveText, true, 0.2f);
        for (int i = 0; i < _additionalRenderer.Length; i++)
        {
            _additionalRenderer[i].material.DOFade(1, 0.2f).SetUpdate(true);
        }
        // Each countdown step lasts the countdown curve's last key time plus 0.01 s, so the
        // curve's length sets the pace. A curve ending at 1.0 gives about 1.01 s per number.
        var endTime = _countdownFadeOut.keys.Last().time;
        // The countdown runs on scaled time, unlike the label and renderer fades, which are set to
        // unscaled update.
        var sequence = DOTween.Sequence();
        FadeNumber(sequence, endTime, _countdown3Text, _countdown3Sound);
        FadeNumber(sequence, endTime, _countdown2Text, _countdown2Sound);
        FadeNumber(sequence, endTime, _countdown1Text, _countdown1Sound);
       
    }
    /// <summary>
    /// Appends one countdown step: play the sound and show the texts at full alpha, wait 0.01 s,
    /// start their fades, then wait the fade time. This way the next number appears only after this
    /// one has faded.
    /// </summary>
    private void FadeNumber(Sequence sequence,float time, TextMesh[] texts, AudioClip sound)
    {
        sequence.AppendCallback(() =>
        {
            AudioManager.Instance.PlayEffect(sound, transform.position);
            for (int i = 0; i < texts.Length; i++)
            {
                var text = texts[i];
                text.color = text.color.WithA(1);
                text.gameObject.SetActive(true);
            }

        }).AppendInterval(0.01f).AppendCallback(() =>
        {
            FadeTexts(texts, time);
        }).AppendInterval(time);
    }
    private void FadeTexts(TextMesh[] texts, float time)
    {
        for (int i = 0; i < texts.Length; i++)
        {
            var text = texts[i];
            // Each text is declared inside the loop, so each closure fades and later deactivates
            // its own element. The deactivation keeps it hidden until FadeNumber shows it again.
            DOTween.ToAlpha(() => text.color, (x) => text.color = x, 0, time).SetEase(_countdownFadeOut).OnComplete(() =>
            {
                text.gameObject.SetActive(false);
            });
        }
    }

    private void InstanceOnWaveStart(Int32 wave)
    {
        FadeText(_waveText, false, _duration);
        for (int i = 0; i < _additionalRenderer.Length; i++)
        {
            // The loop variable i is shared by every closure and would equal Length by completion
            // time, so each callback gets its own copy.
            int tempi = i; 
            // This fade-out runs on scaled time over _duration, whereas the fade-in in Show used
            // unscaled time.
            _additionalRenderer[i].material.DOFade(0, _duration).SetUpdate(false).OnComplete(() =>
            {
                _additionalRenderer[tempi].gameObject.SetActive(false);
            });
        }
        this.DelayExec(0.1f, () =>
        {
            DoIntroText();
        });
    }
    private void DoIntroText()
    {
        var waveSettings = WaveManager.Instance.CurrentWaveSettings;
        if (!WaveManager.Instance.CurrentIsBossWave)
        {
            AudioManager.Instance.PlayEffect(_goSound, transform.position);
            for (int i = 0; i < _goText.Length; i++)
            {
                var text = _goText[i];
                text.gameObject.SetActive(true);
                text.text = waveSettings.WaveIntroText;
                text.color = text.color.WithA(1);
                // Alpha is reset to 1 first so a repeated wave starts fully visible. The fade
                // length is the go curve's last key time, so the curve alone decides how long the
                // text lingers.
                DOTween.ToAlpha(() => text.color, (x) => text.color = x, 0, _goFadeOut.keys.Last().time).SetEase(_goFadeOut).OnComplete(() =>
                {
                    text.gameObject.SetActive(false);
                });
            }
        }
        else
        {
            for (int i = 0; i < _bossText.Length; i++)
            {
                var text = _bossText[i];
                text.gameObject.SetActive(true);
                text.text = waveSettings.WaveIntroText;
                text.color = text.color.WithA(1);
                DOTween.ToAlpha(() => text.color, (x) => text.color = x, 0, _goBossFadeOut.keys.Last().time).SetEase(_goBossFadeOut).OnComplete(() =>
                {
                    text.gameObject.SetActive(false);
                });
            }
            // The subline starts through a second 0.1 s DelayExec after the headline and fades
            // along the same boss curve.
            this.DelayExec(0.1f, () =>
            {
                for (int i = 0; i < _bossTextSubline.Length; i++)
                {
                    var text = _bossTextSubline[i];
                    text.gameObject.SetActive(true);
                    text.text = waveSettings.WaveIntroSublineText;
                    text.color = text.color.WithA(1);
                    DOTween.ToAlpha(() => text.color, (x) => text.color = x, 0, _goBossFadeOut.keys.Last().time).SetEase(_goBossFadeOut).OnComplete(() =>
                    {
                        text.gameObject.SetActive(false);
                    });
                }
            });

        }


    }
    /// <summary>
    /// Tweens the label's alpha to 1 or 0 on unscaled time. Both callers pass _waveText, whose
    /// object is activated before a fade-in and deactivated only once a fade-out completes.
    /// </summary>
    private void FadeText(TextMesh waveText, bool setVisible, float duration)
    {
        float targetAlpha = setVisible ? 1 : 0;

        if (setVisible)
        {
            _waveText.gameObject.SetActive(true);
        }

        DOTween.ToAlpha(() => waveText.color, (value) =>
        {
            waveText.color = value;
        }, targetAlpha, duration).SetUpdate(true).OnComplete(() =>
        {
            if (!setVisible)
            {
                _waveText.gameObject.SetActive(false);
            }
        });
    }
    #endregion
}
