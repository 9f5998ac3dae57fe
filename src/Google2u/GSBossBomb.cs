namespace Google2u
{
	/// <summary>
	/// BossBomb table: the walking bomb boss's single row. Its phase thresholds start at the
	/// WalkingBomb health in GSEnemies.
	/// </summary>
	public sealed class GSBossBomb : GSTable<GSBossBombRow, GSBossBomb.rowIds>
	{
		public enum rowIds {
			Values
		};

		public static GSBossBomb Instance { get; } = new GSBossBomb();

		private GSBossBomb()
		{
			// UseAttackWhenHealthLower AttackInterval InitialAttackDistance ShieldAfterSeconds ShieldDuration PhaseChangeStunTimes
			// FastWalkDistance FastWalkSpeed ShootingRotationSpeed ShootingRotationTime RocketsDistance RocketsAmount
			// LaserRotationSpeedFast LaserSpinUpTime LasterFastTime LaserFastDamage LasterFastMovementSpeed
			Rows.Add(new GSBossBombRow("Values", "2000,1350,700", "3", "90", "20,30", "8", "4,4,3",
				"80", "400", "90", "4", "10,40", "10",
				"120", "1.5", "4", "25", "250"));
		}
	}
}
