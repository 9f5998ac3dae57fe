using THUtils;
using UnityEngine;

/// <summary>
/// The walking bomb boss's health bar, shown while the boss is active. It shows the health left in
/// the boss's current phase: SetDamageMapping gives the phase's lower and upper health fractions,
/// which map to an empty and a full bar. A mapping of (0, 0) leaves the bar to whoever sets
/// FillAmount (the boss's refill tween).
/// </summary>
public class WalkingBombHealthbar : Singleton<WalkingBombHealthbar>
{
    [SerializeField] private MeshBar _bar;

    private float _lower;
    private float _upper;

    public float FillAmount
    {
        get { return _bar.FillAmount; }
        set { _bar.FillAmount = value; }
    }

    public void SetDamageMapping(float lower, float upper)
    {
        _lower = lower;
        _upper = upper;
    }

    private void Update()
    {
        EnemyBase boss = Singleton<EnemySpawn>.Instance.ActiveEnemies.Find(e => e is EnemyWalkingBomb);
        _bar.gameObject.SetActive(boss != null);
        if (boss != null && _upper > _lower)
        {
            FillAmount = Mathf.Clamp(UnityUtils.Map(boss.Health / boss.InitialHealth, _lower, _upper, 0, 1), 0, 1);
        }
    }
}
