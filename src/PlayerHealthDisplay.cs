using UnityEngine;

/// <summary>
/// HUD bar of the player's health, as JetpackBar is of fuel.
/// </summary>
public class PlayerHealthDisplay : DisplayBar<PlayerHealthDisplay>
{
    private Color _baseColor;

    /// <summary>
    /// Fraction of health left, e.g. 40 of 130 (with MoreHealthPerk) gives about 0.31.
    /// </summary>
    protected override float FillAmount => THUtils.Singleton<PhysicsPlayer>.Instance.Health / THUtils.Singleton<PhysicsPlayer>.Instance.MaxHealth;

    private void Start()
    {
        _baseColor = _bar.Color;
    }

    protected override Color GetTargetColor() => _baseColor;
}
