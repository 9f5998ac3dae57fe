/*
 * Plays a sound and fades in a warning popup once per wave, when the wave timer drops to 30
 * seconds and again at 10 seconds, then fades it back out. WaveStart resets the shown flags, and
 * Update checks WaveTimeLeft each frame.
 */
using DG.Tweening;
using MiveRix;
using UnityEngine;

public class WaveTimeLeftWarningPopup : MiveRix.Singleton<WaveTimeLeftWarningPopup>
{
	[SerializeField] private GameObject _30s;
	[SerializeField] private GameObject _10s;

	[SerializeField] private TextMesh[] _30sTexts;
	[SerializeField] private TextMesh[] _10sTexts;

	[SerializeField] private AnimationCurve _curve;

	[SerializeField] private MeshRenderer _30sBox;
	[SerializeField] private MeshRenderer _10sBox;

	[SerializeField] private AudioClip _30sSound;
	[SerializeField] private AudioClip _10sSound;

	private bool _30sShown;
	private bool _10sShown;

	[SerializeField]
	private float _showDuration = 4;
	[SerializeField]
	private float _fadeDuration = 1;

	private void Start()
	{
		// Deactivating here also stops Update from running without a manager, since Update reads
		// WaveManager.Instance without a check.
		if (WaveManager.Instance == null)
		{
			gameObject.SetActive(false);
			return;
		}
		WaveManager.Instance.WaveStart += InstanceOnWaveStart;
		_30s.SetActive(false);
		_10s.SetActive(false);
	}

	private void InstanceOnWaveStart(int i)
	{
		_30sShown = false;
		_10sShown = false;
	}

	private void Update()
	{
		if (WaveManager.Instance.WaveActive)
		{
		    // The 30-second warning needs a wave longer than 30 seconds, so a shorter wave does
		    // not fire it the moment it starts.
		    if (WaveManager.Instance.WaveTimeLeft <= 30f && !_30sShown && WaveManager.Instance.WaveLengthTime > 30f)
		    {
                _30sShown = true;
		        Show(_30s, _30sTexts, _30sBox, _30sSound);
		    }
		    if (WaveManager.Instance.WaveTimeLeft <= 10 && !_10sShown)
		    {
		        _10sShown = true;
		        Show(_10s, _10sTexts, _10sBox, _10sSound);
		    }
		}
	}

	private void Show(GameObject popup, TextMesh[] texts, MeshRenderer box, AudioClip sound)
	{
        MiveRix.Singleton<AudioManager>.Instance.PlayEffect(sound, Vector3.zero);
	    popup.SetActive(true);
		for (int i = 0; i < texts.Length; i++)
		{
			FadeText(texts[i], true);
		}
		// SetUpdate(false) keeps these tweens on scaled time, so they pause when Time.timeScale is
		// 0.
		box.material.DOFade(1, _fadeDuration).SetUpdate(false);

		// With _showDuration 4 and _fadeDuration 1, the popup fades in over the first second,
		// starts fading at 3 and deactivates at 4.
		this.DelayExec(_showDuration - _fadeDuration, () =>
		{
			for (int i = 0; i < texts.Length; i++)
			{
				FadeText(texts[i], false);
			}
			box.material.DOFade(0, _fadeDuration).SetUpdate(false).OnComplete(() => popup.SetActive(false));
		});
	}

	private void FadeText(TextMesh text, bool setVisible)
	{
		float endValue = setVisible ? 1 : 0;

		DOTween.ToAlpha(() => text.color, value => text.color = value,
					 endValue, _fadeDuration).SetUpdate(false);
	}
}
