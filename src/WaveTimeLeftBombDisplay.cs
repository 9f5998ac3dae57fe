/*
 * Writes the remaining wave time into several TextFx texts every 0.05 seconds, switching to the
 * danger colour at 5 seconds or less. Without a WaveManager it shows the tutorial bomb time in the
 * standard colour. Mesh exposes the mesh of the TextFxNative on the same object.
 */
using System.Collections;
using System.Text;
using MiveRix;
using TextFx;
using UnityEngine;

public class WaveTimeLeftBombDisplay : Singleton<WaveTimeLeftBombDisplay>
{
    [SerializeField] private TextFxNative[] _texts = null;
    private TextFxNative _textFxNative;
    [SerializeField] private Color _standardColor = Color.grey;
    [SerializeField] private Color _dangerColor = Color.red;

    private StringBuilder _sb = new StringBuilder(8);

    void OnEnable()
    {
        for (int i = 0; i < _texts.Length; i++)
        {
            // Master animations are cleared on each text here before the first update, and again
            // after every text change in the loop.
            _texts[i].AnimationManager.m_master_animations = null;
        }
        _textFxNative = GetComponent<TextFxNative>();
        StartCoroutine(UpdateTexts());
    }

    public Mesh Mesh
    {
        get
        {
            return _textFxNative.MMesh;
        }
    }

    private IEnumerator UpdateTexts()
    {
        yield return null;
        yield return null;
        while (true)
        {
            float waveTimeLeft;

            // Setting Length to 0 reuses the one builder instead of allocating a new one each
            // tick.
            _sb.Length = 0;
            Color textColour;
            if (WaveManager.Instance != null)
            {
                waveTimeLeft = WaveManager.Instance.WaveTimeLeft;
                textColour = waveTimeLeft > 5f ? _standardColor : _dangerColor;
            }
            else
            {
                waveTimeLeft = BombDefusalTutorialWaypoint.BombTimeLeft;
                textColour = _standardColor;
            }

            // Formats the time as [m:]ss:hh, with minutes only when there is at least one. For
            // example, 65.5 gives minutes 1, seconds 5 and hundredths 50, so "1:05:50", while 8.25
            // gives "08:25".
            int minutes = (int)(waveTimeLeft / 60);
            if (minutes > 0)
            {
                _sb.Append(minutes);
                _sb.Append(":");
            }
            int seconds = (int)(waveTimeLeft % 60);
            if (seconds < 10)
                _sb.Append("0");
            _sb.Append(seconds);
            _sb.Append(":");
            int hundredths = (int)(waveTimeLeft % 1 * 100);
            if (hundredths < 10)
                _sb.Append("0");
            _sb.Append(hundredths);

            for (int i = 0; i < _texts.Length; i++)
            {
                TextFxNative txt = _texts[i];
                txt.m_textColour = textColour;
                txt.Text = _sb.ToString();
                txt.AnimationManager.m_master_animations = null;
            }
            yield return new WaitForSeconds(0.05f);
        }
    }
}
