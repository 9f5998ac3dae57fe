/*
 * Shows an end-of-wave banner. Show fades in the wave number and extra meshes, and also a defused
 * group when every bomb was defused on a non-boss wave. After _showDuration, StartHide fades all
 * of them out over _fadeOutDuration and deactivates each piece when its fade finishes. The tweens
 * use SetUpdate(true), so they run independent of Time.timeScale.
 */
using DG.Tweening;
using MiveRix;
using UnityEngine;

public class WaveOutro : MiveRix.Singleton<WaveOutro>
{
    [SerializeField] private TextMesh _waveText;
    [SerializeField] private MeshRenderer[] _additionalRenderer;
    [SerializeField] private TextMesh[] _additionalText;

    [SerializeField] private MeshRenderer[] _defusedRenderer;
    [SerializeField] private TextMesh[] _defusedText;
    [SerializeField] private float _showDuration = 2f;
    [SerializeField] private float _fadeOutDuration = 2f;

    // Use this for initialization
    void Start()
    {
        // Without a WaveManager the banner is switched off; otherwise every part starts hidden
        // until Show is called.
        if (WaveManager.Instance == null)
        {
            gameObject.SetActive(false);
            return;
        }
        _waveText.gameObject.SetActive(false);
        MiveRix.UnityUtils.SetGameObjectActiveAll(_additionalRenderer, false);
        MiveRix.UnityUtils.SetGameObjectActiveAll(_additionalText, false);
        MiveRix.UnityUtils.SetGameObjectActiveAll(_defusedRenderer, false);
        MiveRix.UnityUtils.SetGameObjectActiveAll(_defusedText, false);
    }

    public void Show()
    {
        for (int i = 0; i < _additionalRenderer.Length; i++)
        {
            _additionalRenderer[i].gameObject.SetActive(true);
            _additionalRenderer[i].material.DOFade(1, 0.2f).SetUpdate(true);
        }
        for (int i = 0; i < _additionalText.Length; i++)
        {
            FadeText(_additionalText[i], true, 0.2f);
        }
		// The displayed number is CurrentWave plus one, so a CurrentWave of 2 reads "Wave 3".
		_waveText.text = "Wave " + (WaveManager.Instance.CurrentWave + 1);
		FadeText(_waveText, true, 0.2f);

	    if (BombSpawner.Instance.DefusedBombs == BombSpawner.Instance.TotalBombs && !WaveManager.Instance.CurrentIsBossWave)
	    {
			for (int i = 0; i < _defusedRenderer.Length; i++)
			{
				_defusedRenderer[i].gameObject.SetActive(true);
				_defusedRenderer[i].material.DOFade(1, 0.2f).SetUpdate(true);
			}
			for (int i = 0; i < _defusedText.Length; i++)
			{
				FadeText(_defusedText[i], true, 0.2f);
			}
	    }
		this.DelayExec(_showDuration, () => StartHide());
	}

    private void StartHide()
    {
        FadeText(_waveText, false, _fadeOutDuration);
        for (int i = 0; i < _additionalText.Length; i++)
        {
            FadeText(_additionalText[i], false, _fadeOutDuration);
        }
        for (int i = 0; i < _additionalRenderer.Length; i++)
        {
            // The lambda copies the loop counter because it runs after the loop ends, when i would
            // equal the array length and index past the end.
            int index = i;
	        _additionalRenderer[i].material.DOFade(0, _fadeOutDuration).SetUpdate(true).OnComplete(() => _additionalRenderer[index].gameObject.SetActive(false));
        }
		if (BombSpawner.Instance.DefusedBombs == BombSpawner.Instance.TotalBombs)
		{
			for (int i = 0; i < _defusedRenderer.Length; i++)
			{
				int index = i;
				_defusedRenderer[i].material.DOFade(0, _fadeOutDuration).SetUpdate(true).OnComplete(() => _defusedRenderer[index].gameObject.SetActive(false));
			}
			for (int i = 0; i < _defusedText.Length; i++)
			{
				FadeText(_defusedText[i], false, _fadeOutDuration);
			}
		}
	}

    private void FadeText(TextMesh text, bool setVisible, float duration)
    {
        float endValue = setVisible ? 1 : 0;

        // Fading in activates the object first so the tween is visible. Fading out deactivates the
        // object only once its alpha reaches 0.
        if (setVisible)
            text.gameObject.SetActive(true);

        // The tween starts from the text's current alpha, so a text that is already at alpha 1
        // shows no visible fade-in.
        DOTween.ToAlpha(() => text.color, value => text.color = value,
                     endValue, duration)
            .SetUpdate(true)
            .OnComplete(() => 
            { 
                if(!setVisible)
                    text.gameObject.SetActive(false); 
            });
    }
}
