using UnityEngine;
using UnityEngine.UI;
[RequireComponent(typeof(Text))]
public class ShowWaveNumber : MonoBehaviour
{
    private Text _text;
    private void Start()
    {
        _text = GetComponent<Text>();
        // Subscribes in Start, so a wave that starts before this object's Start is not shown. Wave
        // numbers arrive zero-based and are displayed from 1, e.g. 0 shows "1".
        WaveManager.Instance.WaveStart += UpdateText;
    }

    /// <summary>
    /// Unsubscribes when this display goes, as the wave manager may live on.
    /// </summary>
    private void OnDestroy()
    {
        if (WaveManager.Instance != null)
            WaveManager.Instance.WaveStart -= UpdateText;
    }

    private void UpdateText(int waveNumber)
    {
        _text.text = (waveNumber + 1).ToString();
    }
}
