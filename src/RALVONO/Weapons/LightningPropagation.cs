/*
 * One segment of a branching lightning chain: it spans from one transform to an enemy, redraws
 * itself each frame, and spawns child segments to other enemies near its end. Segments form a
 * tree: damage enters at the root and is passed down, and stopping a segment stops its whole
 * subtree. Each segment registers its end enemy in ElectroWeapon's static map, so one segment
 * feeds each enemy, and a shorter path through another segment takes that enemy over.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using THUtils;
namespace RALVONO.Weapons
{
    public class LightningPropagation : MonoBehaviour
    {
        private float _secondaryRange;
        private Transform _from;
        private Transform _to;
        private float _range;
        private LightningPropagation _prefab;
        private List<LightningPropagation> _children;
        private bool _isOriginal;
        private ElectroWeapon _electroWeapon;
        private Action<bool> _onStop;
        private float _initialDamageDelay;

        /// <summary>
        /// Path length from the root to this segment's end: its own span plus the parent's Length,
        /// recursively.
        /// </summary>
        public float Length {
            get {
                float length = Vector3.Distance(_from.position, _to.position);
                if (Parent != null)
                {
                    length += Parent.Length;
                }
                return length;
            }
        }

        public LightningPropagation Parent { get; private set; }

        private void Update()
        {
            // An end that is gone ends the segment.
            if (_from == null || _to == null)
            {
                Stop();
                return;
            }
            float distance = Vector3.Distance(_from.position, _to.position);
            // A segment beyond its range ends, and so does a child whose parent has been
            // destroyed.
            if (distance > _range || (Parent == null && !_isOriginal))
            {
                Stop();
                return;
            }
            transform.position = _from.position;
            // Scaled uniformly by the span and turned toward _to, so the effect covers the gap.
            transform.localScale = distance * Vector3.one;
            transform.LookAt(_to, _from.position);

            var enemies = Singleton<EnemySpawn>.Instance.GetEnemiesInRange(_to.position, _secondaryRange);
            foreach (var item in enemies)
            {
                if (_to != item)
                {
                    LightningPropagation lightningPropagation;
                    bool alreadyConnected = ElectroWeapon.IsAlreadyConnected(item, out lightningPropagation);
                    // For an enemy already held by this segment's own child, the child's Length
                    // equals Length plus the gap, so pathLength is not smaller and the child is
                    // left alone.
                    if (alreadyConnected && lightningPropagation != this)
                    {
                        float pathLength = Length + Vector3.Distance(_to.position, item.position);
                        // Takes over only when the path through this segment is shorter and this
                        // segment's parent is neither that segment nor one of its ancestors.
                        if (pathLength < lightningPropagation.Length && !lightningPropagation.IsParent(this))
                        {
                            lightningPropagation.Stop();
                            SpawnChild(item);
                        }
                    }
                    else
                    {
                        SpawnChild(item);
                    }
                }
            }


        }

        public void Init(Transform from, Transform to, float range, LightningPropagation prefab, ElectroWeapon weapon, LightningPropagation parent, float initialDamageDelay, Action<bool> onStop = null)
        {
            _from = from;
            _to = to;
            _range = range;
            // Registering may stop an older segment that ended at the same enemy.
            ElectroWeapon.RegisterConnection(this, _to);
            _children = new List<LightningPropagation>();
            _prefab = prefab;
            Parent = parent;
            _isOriginal = Parent == null;
            // Child range and slow factor come from the Electro row, whatever weapon created the
            // segment.
            _secondaryRange = Google2u.GSWeapons.Instance.GetRow(Google2u.GSWeapons.rowIds.Electro).CustomValue[0];
            var enemy = _to.GetComponent<EnemyBase>();
            if (enemy != null)
            {
                enemy.SetSpeedModifier(Google2u.GSWeapons.Instance.GetRow(Google2u.GSWeapons.rowIds.Electro).CustomValue[1]);
            }
            _electroWeapon = weapon;
            _onStop = onStop;
            _initialDamageDelay = initialDamageDelay;
        }

        /// <summary>
        /// True when lightningPropagation's parent is this segment or one of this segment's
        /// ancestors, found by walking up the Parent chain.
        /// </summary>
        public bool IsParent(LightningPropagation lightningPropagation)
        {
            if (lightningPropagation.Parent == this)
                return true;
            
            if (Parent != null)
            {
                return Parent.IsParent(lightningPropagation);
            }
            
            return false;
            
        }

        /// <summary>
        /// Restores the target's speed, stops all children recursively, drops out of its parent's
        /// children, and reports whether the target was killed.
        /// </summary>
        public void Stop(bool enemyKilled = false)
        {
            var enemy = _to != null ? _to.GetComponent<EnemyBase>() : null;
            if (enemy != null)
            {
                enemy.SetSpeedModifier(1);
            }

            // Iterates over a copy, because each child's Stop removes that child from _children.
            foreach (var child in _children.ToList())
            {
                child.Stop();
            }
            if (Parent != null)
            {
                Parent._children.Remove(this);
            }
            if (this != null)
            {
                // Destroy takes effect later in the frame, so the callback below still runs.
                Destroy(this.gameObject);
            }

            if (_onStop != null)
                _onStop(enemyKilled);
        }

        public void ApplyDamage(float damage)
        {
            // Only the root is given a delay, and until it runs out no segment in the chain takes
            // damage.
            if (_initialDamageDelay > 0)
            {
                _initialDamageDelay -= Time.deltaTime;
                return;
            }
            
            var damagable = _to.GetComponent<IDamagable>();
            var enemy = damagable as EnemyBase;
            // A target that cannot be attacked ends the segment without counting as a kill.
            if (enemy != null && !enemy.IsAttackable)
            {
                Stop();
                return;
            }


            if (damagable != null && !damagable.IsDead)
            {
                damagable.Damage(damage, _from.position, DamageType.Continuous);
                for (int i = 0; i < _children.Count; i++)
                {
                    // Children receive the full amount, so every enemy in the chain takes the same
                    // damage.
                    _children[i].ApplyDamage(damage);
                }
            }
            else
            {
                // A missing or dead damageable ends the segment as a kill, which the root's
                // callback turns into a cooldown.
                Stop(true);
            }
        }

        private void SpawnChild(Transform enemy)
        {
            var inst = Instantiate(_prefab);
            inst.Init(_to, enemy.transform, _secondaryRange, _prefab, _electroWeapon, this, 0);
            _children.Add(inst);
            _electroWeapon.OnFocussingAdditionalTarget(enemy);
        }
    }
}
