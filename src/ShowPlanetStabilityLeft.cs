/*
 * Writes the wave manager's planet stability, rounded up to a whole percent, into this object's
 * Text on enable or on request, and skips this when there is no wave manager.
 */
using DG.Tweening;
using ProceduralToolkit;
// ReSharper disable once CheckNamespace
using UnityEngine;
using UnityEngine.UI;
public class ShowPlanetStabilityLeft : MonoBehaviour
{
    private void OnEnable()
    {
        UpdateText();
    }

    public void UpdateText()
    {
        if (WaveManager.Instance != null)
        {
            GetComponent<Text>().text = Mathf.CeilToInt(WaveManager.Instance.PlanetStabilityLeft) + "%";
        }
    }
}
