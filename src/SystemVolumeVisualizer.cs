/*
 * Polls the Android music stream volume through the Java bridge and, when it changes, shows a
 * slider that fades in, holds and fades out. Start hides the panel and launches the polling
 * coroutine, and each change calls ShowVolume. ShowVolume rebuilds the fade sequence and tells the
 * menu manager a panel is open, using a private MenuDummy as the panel key, then reports it closed
 * when the fade ends.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using ProceduralToolkit;
using UnityEngine;
using UnityEngine.UI;
public class SystemVolumeVisualizer : MonoBehaviour
{
    private const string AUDIO_SERVICE = "audio";
    /// <summary>
    /// Android's music stream type, passed to both volume queries.
    /// </summary>
    private const int STREAM_MUSIC = 3;
    [SerializeField]
    private CanvasGroup _volumeParent;
    [SerializeField]
    private Slider _volumeBar;
    [SerializeField]
    private float _fadeSpeed = 0.3f;
    [SerializeField]
    private float _showTime = 2f;
    /// <summary>
    /// -1 means no reading yet, so the first poll only records the volume and shows nothing.
    /// </summary>
    private int _lastVolume = -1;
    private Sequence _sequence;
    private WaitForSeconds _wait;
    private MenuDummy _menuDummy;
    private void Start()
    {
        _menuDummy = new MenuDummy();
        _volumeParent.alpha = 0.0f;
        _volumeParent.gameObject.SetActive(false);
        _wait = new WaitForSeconds(0.1f);
        StartCoroutine(CheckVolume());
    }
    
    public IEnumerator CheckVolume()
    {
        // get a reference to the activity
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

        // get a reference to the application context
        AndroidJavaObject context = activity.Call<AndroidJavaObject>("getApplicationContext");

        // get a reference to the audio service
        int current = 0;
        using (var audioManager = context.Call<AndroidJavaObject>("getSystemService", AUDIO_SERVICE))
        {
            // The slider range matches the stream's maximum, so raw volume steps map straight onto
            // the bar.
            _volumeBar.maxValue = audioManager.Call<int>("getStreamMaxVolume",STREAM_MUSIC);
            while (true)
            {
                current = audioManager.Call<int>("getStreamVolume",STREAM_MUSIC);

                if (current != _lastVolume && _lastVolume != -1)
                {
                    ShowVolume(current);
                }
                _lastVolume = current;

                yield return _wait;
            }
        }
    }

    private void ShowVolume(int vol)
    {
        // A running sequence is killed so that a new change restarts the fade from the current
        // alpha instead of stacking two fades.
        if (_sequence != null && _sequence.IsPlaying())
        {
            _sequence.Kill();
        }
        _volumeParent.gameObject.SetActive(true);
        _volumeBar.value = vol;
        if (MenuManager.Instance != null)
        {
            MenuManager.Instance.PanelEnabled(_menuDummy,false);
        }
        // Unscaled update keeps the fade running while the time scale is zero. With the defaults
        // 0.3 and 2, the panel fades in for 0.3 s, holds for 1.7 s and starts fading out 2 s after
        // the change.
        _sequence = DOTween.Sequence().SetUpdate(true);
        _sequence.Append(_volumeParent.DOFade(1.0f, _fadeSpeed));
        _sequence.AppendInterval(_showTime - _fadeSpeed);
        _sequence.Append(_volumeParent.DOFade(0.0f, _fadeSpeed)).OnComplete(() =>
        {
            if (MenuManager.Instance != null)
            {
                MenuManager.Instance.PanelDisabled(_menuDummy);
            }
        });
    }
}
