/// <summary>
/// What dealt the damage; receivers choose hit effects and sounds by it.
/// </summary>
public enum DamageType
{
    None,
    Default,
    Weapon,
    ProjectileHit,
    MeleeHit,
    Continuous,
    Acid,
    BombExplosion
}
