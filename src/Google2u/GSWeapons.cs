namespace Google2u
{
	/// <summary>
	/// Weapons table. Player weapons: Default (unlimited), Shotgun, Gatling, Electro,
	/// RocketLauncher, DroneGun (perk); the rest belong to enemies. Enemy and unlimited weapons
	/// have AvailableTime 100000. CustomValue:
	/// Shotgun [0] cone angle in degrees, [1] full-damage distance, [2] damage at Range,
	/// [3] pushback on survivors; Electro [0] chain range, [1] enemy speed factor, [2] cooldown
	/// after a kill, [3] delay before the first damage; Spitter [0] acid radius, [1] acid seconds;
	/// EnemyTank (the tank's BigShooterWeapon) [0] burst size, [1] pause after a burst.
	/// </summary>
	public sealed class GSWeapons : GSTable<GSWeaponsRow, GSWeapons.rowIds>
	{
		public enum rowIds {
			Default, Shotgun, Gatling, Electro, RocketLauncher, DroneGun, Spitter, EnemyShooter, EnemyRocketLauncher, WalkingBombGun, EnemyTank
		};

		public static GSWeapons Instance { get; } = new GSWeapons();

		private GSWeapons()
		{
			//                                    Damage Range FireRate ProjectileSpeed AvailableTime CustomValue
			Rows.Add(new GSWeaponsRow("Default",             "10", "45", "4", "120", "100000", ""));
			Rows.Add(new GSWeaponsRow("Shotgun",             "40", "35", "1.2", "0", "15", "60,12,10,15"));
			Rows.Add(new GSWeaponsRow("Gatling",             "6", "50", "12", "150", "180", ""));
			Rows.Add(new GSWeaponsRow("Electro",             "40", "40", "1", "0", "15", "20,0.5,0.5,0.2"));
			Rows.Add(new GSWeaponsRow("RocketLauncher",      "60", "60", "2", "60", "10", ""));
			Rows.Add(new GSWeaponsRow("DroneGun",            "5", "40", "3", "120", "100000", ""));
			Rows.Add(new GSWeaponsRow("Spitter",             "10", "50", "0.4", "40", "100000", "6,5"));
			Rows.Add(new GSWeaponsRow("EnemyShooter",        "5", "60", "1", "50", "100000", ""));
			Rows.Add(new GSWeaponsRow("EnemyRocketLauncher", "15", "80", "0.5", "35", "100000", ""));
			Rows.Add(new GSWeaponsRow("WalkingBombGun",      "4", "80", "6", "60", "100000", ""));
			Rows.Add(new GSWeaponsRow("EnemyTank",           "8", "60", "2", "50", "100000", "4,2.5"));
		}
	}
}
