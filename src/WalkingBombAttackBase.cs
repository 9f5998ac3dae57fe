/*
 * Contract each boss attack implements: start, report running, abort.
 */
using UnityEngine;

public abstract class WalkingBombAttackBase : MonoBehaviour
{
    public abstract void Attack();

    public abstract bool Active { get; }

    public abstract void AbortAttack();
}
