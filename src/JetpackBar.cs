/*
 * Drives a bar from the player's remaining jetpack time, flags it to blink in the alarm colour
 * when low during flight, and lets upgrades swap its icon, add a particle effect and change its
 * resting colour.
 */
using UnityEngine;

public class JetpackBar : DisplayBar<JetpackBar>
{
    [SerializeField] Transform _particleParrent;
    [SerializeField] GameObject _normalIcon;
    [SerializeField] GameObject _fasterIcon;

    [SerializeField] Color _alarmColor = Color.red;

    Transform _solarFuelEffectInstance;

    Color _baseColor;

    /// <summary>
    /// Ratio of remaining to maximum jetpack time, e.g. 2 of 5 seconds gives 0.4.
    /// </summary>
    protected override float FillAmount => THUtils.Singleton<PhysicsPlayer>.Instance.JetpackTimeRemaining / THUtils.Singleton<PhysicsPlayer>.Instance.MaxJetpackTime;

    private void Start()
    {
        // The colour Update keeps the bar at; the faster-refuel upgrade replaces it.
        _baseColor = _bar.Color;
        _blinkColor = _alarmColor;
    }

    protected override void Update()
    {
        // Set before base.Update runs; with 2 of 5 seconds left (0.4) it blinks, but only while
        // the jetpack is active.
        _blink = THUtils.Singleton<PhysicsPlayer>.Instance.JetpackActive && FillAmount <= 0.4f;
        base.Update();
    }

    public void ActivateJetpackOverdriveIcon()
    {
        _normalIcon.SetActive(false);

        _fasterIcon.SetActive(true);
    }

    protected override Color GetTargetColor() => _baseColor;

    internal void FasterRefuelEffect(ParticleSystem barParticleSystem, Color jetpackUpgradeColor)
    {
        _solarFuelEffectInstance = Instantiate(barParticleSystem.transform, _particleParrent);

        // Resets the copy's local transform so it sits at the parent's origin, unrotated and at
        // unit scale.
        _solarFuelEffectInstance.transform.localPosition = Vector3.zero;
        _solarFuelEffectInstance.transform.localRotation = Quaternion.identity;
        _solarFuelEffectInstance.transform.localScale = Vector3.one;

        _baseColor = jetpackUpgradeColor;
    }
}
