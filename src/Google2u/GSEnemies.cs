namespace Google2u
{
	/// <summary>
	/// Enemies table, one row per enemy prefab type (EnemyBase._type). MaxSpeed is a velocity
	/// per physics step (400 is 8 units per second). CustomValue: Melee/MeleeSmall [0] hit damage;
	/// Worm [0] damage, [1] and [6] the two stun times, [2] delay before surfacing, [3] hide
	/// animation length, [4] push force, [5] auto attack after seconds; WalkingBomb [0] attack
	/// distance.
	/// </summary>
	public sealed class GSEnemies : GSTable<GSEnemiesRow, GSEnemies.rowIds>
	{
		public enum rowIds {
			Melee, MeleeSmall, Shooter, Tank, Spitter, Jetpack, JetpackBoss, Worm, WalkingBomb
		};

		public static GSEnemies Instance { get; } = new GSEnemies();

		private GSEnemies()
		{
			// MaxSpeed StopDistanceMin StopDistanceMax Health CanSpawnInCrater SpawnWhenNotNearBomb AutoDestroyDistance
			// ChangePositionAfterShots MinDistanceBetweenShootingPositions MaxCountPerWave EscapeDistance CustomValue
			Rows.Add(new GSEnemiesRow("Melee", "400", "4", "6", "120", "true", "true", "120", "", "0", "0", "0", "12"));
			Rows.Add(new GSEnemiesRow("MeleeSmall", "550", "3", "5", "30", "true", "true", "120", "", "0", "0", "0", "5"));
			Rows.Add(new GSEnemiesRow("Shooter", "300", "30", "45", "60", "false", "false", "120", "2,3,4", "25", "0", "15", ""));
			Rows.Add(new GSEnemiesRow("Tank", "150", "35", "50", "250", "false", "false", "120", "4,5,6", "25", "4", "15", ""));
			Rows.Add(new GSEnemiesRow("Spitter", "200", "30", "45", "150", "false", "true", "120", "2,3", "25", "4", "12", ""));
			Rows.Add(new GSEnemiesRow("Jetpack", "450", "25", "40", "80", "false", "false", "120", "3,4,5", "25", "0", "12", ""));
			Rows.Add(new GSEnemiesRow("JetpackBoss", "400", "30", "45", "1000", "false", "false", "1000", "5,6,8", "25", "0", "15", ""));
			Rows.Add(new GSEnemiesRow("Worm", "350", "8", "12", "500", "true", "true", "1000", "", "0", "0", "0", "30,6,1.5,1.2,40,8,4.5"));
			Rows.Add(new GSEnemiesRow("WalkingBomb", "150", "10", "15", "2000", "false", "false", "1000", "", "0", "0", "0", "150"));
		}
	}
}
