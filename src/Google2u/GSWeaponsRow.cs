using System.Collections.Generic;
using System;

namespace Google2u
{
	/// <summary>
	/// Weapons row: one weapon's tuning, read by WeaponBase and its subclasses.
	/// </summary>
	[Serializable]
	public class GSWeaponsRow : GSRow
	{
		private static readonly string[] Columns = { "Damage", "Range", "FireRate", "ProjectileSpeed", "AvailableTime", "CustomValue" };

		/// <summary>
		/// Damage per hit, or per second for continuous weapons (Electro, Spitter acid).
		/// </summary>
		public int Damage;
		public float Range;
		/// <summary>
		/// Shots per second.
		/// </summary>
		public float FireRate;
		public float ProjectileSpeed;
		/// <summary>
		/// Ammo: seconds of fire for continuous weapons, shots for the others.
		/// </summary>
		public float AvailableTime;
		/// <summary>
		/// Weapon-specific values; their meaning is given in GSWeapons.
		/// </summary>
		public List<float> CustomValue;

		/// <summary>
		/// The cells follow Columns.
		/// </summary>
		public GSWeaponsRow(string _ID, params string[] _cells) : base(Columns, _cells)
		{
			Damage = Int("Damage");
			Range = Float("Range");
			FireRate = Float("FireRate");
			ProjectileSpeed = Float("ProjectileSpeed");
			AvailableTime = Float("AvailableTime");
			CustomValue = Floats("CustomValue");
		}
	} // GSWeaponsRow
} // Google2u
