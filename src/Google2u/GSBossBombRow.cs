using System.Collections.Generic;
using System;

namespace Google2u
{
	/// <summary>
	/// BossBomb row: the walking bomb boss's tuning. Times are in seconds, speeds in the units of
	/// GSEnemies.MaxSpeed, rotation speeds in degrees per second.
	/// </summary>
	[Serializable]
	public class GSBossBombRow : GSRow
	{
		private static readonly string[] Columns = { "UseAttackWhenHealthLower", "AttackInterval", "InitialAttackDistance", "ShieldAfterSeconds", "ShieldDuration", "PhaseChangeStunTimes", "FastWalkDistance", "FastWalkSpeed", "ShootingRotationSpeed", "ShootingRotationTime", "RocketsDistance", "RocketsAmount", "LaserRotationSpeedFast", "LaserSpinUpTime", "LasterFastTime", "LaserFastDamage", "LasterFastMovementSpeed" };

		/// <summary>
		/// Health at or below which phase 0, 1 and 2 start; the first is the full health.
		/// </summary>
		public List<int> UseAttackWhenHealthLower;
		public float AttackInterval;
		public float InitialAttackDistance;
		/// <summary>
		/// Min and max of the time between shields.
		/// </summary>
		public List<float> ShieldAfterSeconds;
		public float ShieldDuration;
		/// <summary>
		/// Stun on entering phase 1 and phase 2, then the death delay.
		/// </summary>
		public List<float> PhaseChangeStunTimes;
		public float FastWalkDistance;
		public float FastWalkSpeed;
		public float ShootingRotationSpeed;
		public float ShootingRotationTime;
		/// <summary>
		/// Min and max angle in degrees, at the planet centre, between the boss and a rocket target.
		/// </summary>
		public List<float> RocketsDistance;
		public int RocketsAmount;
		public float LaserRotationSpeedFast;
		public float LaserSpinUpTime;
		public float LasterFastTime;
		/// <summary>
		/// Damage per second.
		/// </summary>
		public float LaserFastDamage;
		public float LasterFastMovementSpeed;

		/// <summary>
		/// The cells follow Columns; the column names really are spelled "Laster".
		/// </summary>
		public GSBossBombRow(string _ID, params string[] _cells) : base(Columns, _cells)
		{
			UseAttackWhenHealthLower = Ints("UseAttackWhenHealthLower");
			AttackInterval = Float("AttackInterval");
			InitialAttackDistance = Float("InitialAttackDistance");
			ShieldAfterSeconds = Floats("ShieldAfterSeconds");
			ShieldDuration = Float("ShieldDuration");
			PhaseChangeStunTimes = Floats("PhaseChangeStunTimes");
			FastWalkDistance = Float("FastWalkDistance");
			FastWalkSpeed = Float("FastWalkSpeed");
			ShootingRotationSpeed = Float("ShootingRotationSpeed");
			ShootingRotationTime = Float("ShootingRotationTime");
			RocketsDistance = Floats("RocketsDistance");
			RocketsAmount = Int("RocketsAmount");
			LaserRotationSpeedFast = Float("LaserRotationSpeedFast");
			LaserSpinUpTime = Float("LaserSpinUpTime");
			LasterFastTime = Float("LasterFastTime");
			LaserFastDamage = Float("LaserFastDamage");
			LasterFastMovementSpeed = Float("LasterFastMovementSpeed");
		}
	} // GSBossBombRow
} // Google2u
