/*
 * Turns one Waves sheet row into typed fields. The cells arrive in Columns order, and GSRow finds
 * each one by its name's position in Columns. The constructor reads the scalar columns into fields
 * through GSRow's Text, Float and Int helpers. The per-enemy weights stay as raw text for callers
 * to read by name.
 */
using System;

namespace Google2u
{
	/// <summary>
	/// Waves row: one wave's type, timing, bombs, enemy spawning and pickups. The per-type weights
	/// are read by name only, through GetStringData: "{EnemyId}Probability" (float),
	/// "Max{EnemyId}Alive" (int, empty for no cap) and "{BombName}Probability" (int).
	/// </summary>
	[Serializable]
	public class GSWavesRow : GSRow
	{
		/// <summary>
		/// Position matters: cell i belongs to the name at index i, so in Wave3 the first cell
		/// "WormBoss" becomes WaveType. A name added here without a cell at the same place in every
		/// GSWaves row shifts every later lookup.
		/// </summary>
		private static readonly string[] Columns = {
			"WaveType", "WaveIntroText", "WaveIntroSublineText", "WaveDuration", "DamageMultiplier", "BossPoints", "Bombs", "BombProbability", "Mines", "NoBombSpawnRadius",
			"EnemySpawnDelayMin", "EnemySpawnDelayMax", "EnemyGroupAmountMin", "EnemyGroupAmountMax", "EnemyInGroupAmountMax", "NotNearBombGroupMin", "NotNearBombGroupMax", "NotNearBombEnemiesMin", "NotNearBombEnemiesMax", "MaxEnemiesAlive",
			"NextWeaponTimeMin", "NextWeaponTimeMax", "NextHealthTimeMin", "NextHealthTimeMax", "ElectroWeaponProbability", "ShotgunWeaponProbability", "GatlingWeaponProbability", "RocketLauncherWeaponProbability",
			"MeleeProbability", "MaxMeleeAlive", "MeleeSmallProbability", "MaxMeleeSmallAlive", "ShooterProbability", "MaxShooterAlive", "TankProbability", "MaxTankAlive", "SpitterProbability", "MaxSpitterAlive",
			"JetpackProbability", "MaxJetpackAlive", "JetpackBossProbability", "MaxJetpackBossAlive", "WormProbability", "MaxWormAlive", "WalkingBombProbability", "MaxWalkingBombAlive" };

		/// <summary>
		/// A WaveType name: Bombs, WormBoss, JetpackTwins or WalkingBomb.
		/// </summary>
		public string WaveType;
		public string WaveIntroText;
		public string WaveIntroSublineText;
		/// <summary>
		/// Seconds; boss waves ignore it.
		/// </summary>
		public float WaveDuration;
		/// <summary>
		/// Parsed in the invariant culture, so a cell such as "1.1" reads as 1.1 on any system
		/// locale.
		/// </summary>
		public float DamageMultiplier;
		public float BossPoints;
		public int Bombs;
		public int Mines;
		public float NoBombSpawnRadius;
		/// <summary>
		/// The Min and Max columns come in pairs; in Wave1 the spawn delay pair is 6 and 10, and
		/// the enemy group amount pair is 1 and 1.
		/// </summary>
		public float EnemySpawnDelayMin;
		public float EnemySpawnDelayMax;
		public int EnemyGroupAmountMin;
		public int EnemyGroupAmountMax;
		public int EnemyInGroupAmountMax;
		public int NotNearBombGroupMin;
		public int NotNearBombGroupMax;
		public int NotNearBombEnemiesMin;
		public int NotNearBombEnemiesMax;
		public int MaxEnemiesAlive;
		public float NextWeaponTimeMin;
		public float NextWeaponTimeMax;
		public float NextHealthTimeMin;
		public float NextHealthTimeMax;
		public float ElectroWeaponProbability;
		public float ShotgunWeaponProbability;
		public float GatlingWeaponProbability;
		public float RocketLauncherWeaponProbability;

		/// <summary>
		/// The cells follow Columns.
		/// </summary>
		public GSWavesRow(string _ID, params string[] _cells) : base(Columns, _cells)
		{
			// Text trims the cell, and an empty one, like WaveIntroSublineText on the Bombs waves,
			// gives an empty string rather than null.
			WaveType = Text("WaveType");
			WaveIntroText = Text("WaveIntroText");
			WaveIntroSublineText = Text("WaveIntroSublineText");
			WaveDuration = Float("WaveDuration");
			DamageMultiplier = Float("DamageMultiplier");
			BossPoints = Float("BossPoints");
			// Int and Float log an error for a cell that fails to parse, an empty one included,
			// and leave 0. A shifted or blank numeric column therefore shows up in the log rather
			// than as an exception.
			Bombs = Int("Bombs");
			Mines = Int("Mines");
			NoBombSpawnRadius = Float("NoBombSpawnRadius");
			EnemySpawnDelayMin = Float("EnemySpawnDelayMin");
			EnemySpawnDelayMax = Float("EnemySpawnDelayMax");
			EnemyGroupAmountMin = Int("EnemyGroupAmountMin");
			EnemyGroupAmountMax = Int("EnemyGroupAmountMax");
			EnemyInGroupAmountMax = Int("EnemyInGroupAmountMax");
			NotNearBombGroupMin = Int("NotNearBombGroupMin");
			NotNearBombGroupMax = Int("NotNearBombGroupMax");
			NotNearBombEnemiesMin = Int("NotNearBombEnemiesMin");
			NotNearBombEnemiesMax = Int("NotNearBombEnemiesMax");
			MaxEnemiesAlive = Int("MaxEnemiesAlive");
			NextWeaponTimeMin = Float("NextWeaponTimeMin");
			NextWeaponTimeMax = Float("NextWeaponTimeMax");
			NextHealthTimeMin = Float("NextHealthTimeMin");
			NextHealthTimeMax = Float("NextHealthTimeMax");
			ElectroWeaponProbability = Float("ElectroWeaponProbability");
			ShotgunWeaponProbability = Float("ShotgunWeaponProbability");
			GatlingWeaponProbability = Float("GatlingWeaponProbability");
			RocketLauncherWeaponProbability = Float("RocketLauncherWeaponProbability");
		}
	} // GSWavesRow
} // Google2u
