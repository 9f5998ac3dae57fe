namespace Google2u
{
	/// <summary>
	/// Waves table, one row per wave in play order (row i is wave i). Past the last row, endless
	/// mode cycles the last three rows, so they are plain bomb waves: a WormBoss wave starts only
	/// through a special destructible event set up for its wave number.
	/// </summary>
	public sealed class GSWaves : GSTable<GSWavesRow, GSWaves.rowIds>
	{
		public enum rowIds {
			Wave1, Wave2, Wave3, Wave4, Wave5, Wave6, Wave7, Wave8, Wave9, Wave10, Wave11
		};

		public static GSWaves Instance { get; } = new GSWaves();

		private GSWaves()
		{
			// WaveType WaveIntroText WaveIntroSublineText WaveDuration DamageMultiplier BossPoints Bombs BombProbability Mines NoBombSpawnRadius
			// EnemySpawnDelayMin/Max EnemyGroupAmountMin/Max EnemyInGroupAmountMax NotNearBombGroupMin/Max NotNearBombEnemiesMin/Max MaxEnemiesAlive
			// NextWeaponTimeMin/Max NextHealthTimeMin/Max Electro/Shotgun/Gatling/RocketLauncher WeaponProbability
			// {Enemy}Probability and Max{Enemy}Alive for Melee MeleeSmall Shooter Tank Spitter Jetpack JetpackBoss Worm WalkingBomb
			Rows.Add(new GSWavesRow("Wave1", "Bombs", "GO!", "", "75", "1", "0", "2", "1", "0", "40",
				"6", "10", "1", "1", "3", "1", "1", "1", "2", "6",
				"15", "25", "20", "35", "0", "1", "1", "0",
				"1", "", "3", "", "0", "", "0", "", "0", "", "0", "", "0", "", "0", "", "0", ""));
			Rows.Add(new GSWavesRow("Wave2", "Bombs", "GO!", "", "90", "1", "0", "3", "1", "2", "40",
				"5", "9", "1", "2", "3", "1", "1", "1", "2", "8",
				"15", "25", "20", "35", "1", "1", "1", "0",
				"1", "", "3", "", "2", "3", "0", "", "0", "", "0", "", "0", "", "0", "", "0", ""));
			Rows.Add(new GSWavesRow("Wave3", "WormBoss", "BOSS: THE WORM", "Hit it while it is above ground", "300", "1", "60", "0", "1", "0", "40",
				"8", "12", "1", "1", "2", "1", "1", "1", "2", "4",
				"10", "20", "15", "25", "1", "1", "1", "1",
				"0", "", "2", "", "0", "", "0", "", "0", "", "0", "", "0", "", "0", "", "0", ""));
			Rows.Add(new GSWavesRow("Wave4", "Bombs", "GO!", "", "90", "1.1", "0", "3", "1", "3", "40",
				"5", "8", "1", "2", "3", "1", "1", "1", "2", "10",
				"15", "25", "20", "35", "1", "1", "1", "0.5",
				"1", "", "2", "", "2", "4", "0", "", "1", "2", "0", "", "0", "", "0", "", "0", ""));
			Rows.Add(new GSWavesRow("Wave5", "JetpackTwins", "BOSS: JETPACK TWINS", "Two of them. Watch the sky", "300", "1.1", "90", "0", "1", "0", "40",
				"8", "12", "1", "1", "2", "1", "1", "1", "2", "4",
				"10", "20", "15", "25", "1", "1", "1", "1",
				"1", "", "2", "", "1", "2", "0", "", "0", "", "0", "", "0", "", "0", "", "0", ""));
			Rows.Add(new GSWavesRow("Wave6", "Bombs", "GO!", "", "100", "1.2", "0", "4", "1", "4", "40",
				"4", "8", "1", "2", "3", "1", "2", "1", "2", "12",
				"15", "25", "20", "35", "1", "1", "1", "0.5",
				"1", "", "2", "", "2", "4", "0", "", "1", "2", "1", "2", "0", "", "0", "", "0", ""));
			Rows.Add(new GSWavesRow("Wave7", "WalkingBomb", "BOSS: WALKING BOMB", "Destroy it before it reaches you", "300", "1.2", "120", "0", "1", "0", "40",
				"8", "12", "1", "1", "2", "1", "1", "1", "2", "4",
				"10", "20", "15", "25", "1", "1", "1", "1",
				"1", "", "2", "", "1", "2", "0", "", "0", "", "0", "", "0", "", "0", "", "0", ""));
			Rows.Add(new GSWavesRow("Wave8", "Bombs", "GO!", "", "100", "1.3", "0", "4", "1", "5", "40",
				"4", "7", "1", "2", "4", "1", "2", "1", "3", "14",
				"15", "25", "20", "35", "1", "1", "1", "0.5",
				"1", "", "2", "", "2", "4", "1", "2", "1", "2", "1", "2", "0", "", "0", "", "0", ""));
			Rows.Add(new GSWavesRow("Wave9", "Bombs", "GO!", "", "100", "1.4", "0", "5", "1", "5", "40",
				"4", "7", "1", "2", "4", "1", "2", "1", "3", "14",
				"15", "25", "20", "35", "1", "1", "1", "0.5",
				"2", "", "2", "", "2", "4", "1", "2", "1", "2", "2", "3", "0", "", "0", "", "0", ""));
			Rows.Add(new GSWavesRow("Wave10", "Bombs", "GO!", "", "110", "1.5", "0", "5", "1", "6", "40",
				"3", "6", "1", "3", "4", "1", "2", "1", "3", "16",
				"15", "25", "20", "35", "1", "1", "1", "0.5",
				"2", "", "2", "", "3", "5", "1", "2", "2", "3", "2", "3", "0", "", "0", "", "0", ""));
			Rows.Add(new GSWavesRow("Wave11", "Bombs", "GO!", "", "110", "1.6", "0", "6", "1", "6", "40",
				"3", "6", "2", "3", "4", "1", "2", "2", "3", "18",
				"15", "25", "20", "35", "1", "1", "1", "0.5",
				"2", "", "3", "", "3", "5", "2", "2", "2", "3", "2", "3", "0", "", "0", "", "0", ""));
		}
	}
}
