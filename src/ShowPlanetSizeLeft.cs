/*
 * Shows the crater manager's destroyed planet area as a rounded percentage in this object's Text
 * each time it is enabled; without _invert it shows the remainder of 100 instead.
 */
using DG.Tweening;
using Google2u;
using ProceduralToolkit;
using UnityEngine;
using UnityEngine.UI;
// ReSharper disable once CheckNamespace
public class ShowPlanetSizeLeft : THUtils.Singleton<ShowPlanetSizeLeft>
{
    [SerializeField]
    private bool _invert;
    private Text _text;

    protected override void Awake()
    {
        base.Awake();
        _text = GetComponent<Text>();
    }
    private void OnEnable()
    {
        if (_invert)
        {
            _text.text = Mathf.RoundToInt(CraterManager.Instance.DestroyedPlanetArea*100) + "%";
        }
        else
        {
            // Example: an area of 0.237 becomes 23.7, which rounds to 24, so this shows 76% and
            // the inverted branch shows 24%.
            _text.text = 100 - Mathf.RoundToInt(CraterManager.Instance.DestroyedPlanetArea*100) + "%";
        }
    }
}
