using System;
using System.Collections.Generic;
using Google2u;
using THUtils;
using UnityEngine;

namespace RALVONO.Weapons
{
    /// <summary>
    /// Settings asset: the weapon prefab and the pickup mesh for each weapon id.
    /// </summary>
    public class WeaponSettings : ScriptableSingleton<WeaponSettings>
    {
        [SerializeField] private List<WeaponEntry> _weapons = new List<WeaponEntry>();

        /// <summary>
        /// Instantiates the id's prefab with the id's GSWeapons row; the caller parents it.
        /// </summary>
        public WeaponBase SpawnWeaponInstance(GSWeapons.rowIds type, bool isPlayerWeapon, Transform owner)
        {
            var weapon = Instantiate(_weapons.Find(w => w.Type == type).Prefab);
            weapon.Setup(GSWeapons.Instance.GetRow(type), isPlayerWeapon, owner);
            return weapon;
        }

        /// <summary>
        /// Also the ammo bar's weapon icon; null for an id without an entry.
        /// </summary>
        public Mesh GetWeaponPickupMesh(GSWeapons.rowIds type)
        {
            var entry = _weapons.Find(w => w.Type == type);
            return entry != null ? entry.PickupMesh : null;
        }

        [Serializable]
        public class WeaponEntry
        {
            public GSWeapons.rowIds Type;
            public WeaponBase Prefab;
            public Mesh PickupMesh;
        }
    }
}
