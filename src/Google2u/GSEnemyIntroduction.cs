namespace Google2u
{
	/// <summary>
	/// EnemyIntroduction table, indexed by wave number like GSWaves. A row names the enemy type
	/// that first appears in that wave and the sizes of its introduction groups; other waves have
	/// an empty row.
	/// </summary>
	public sealed class GSEnemyIntroduction : GSTable<GSEnemyIntroductionRow, GSEnemyIntroduction.rowIds>
	{
		public enum rowIds {
			Wave1, Wave2, Wave3, Wave4, Wave5, Wave6, Wave7, Wave8, Wave9, Wave10, Wave11
		};

		public static GSEnemyIntroduction Instance { get; } = new GSEnemyIntroduction();

		private GSEnemyIntroduction()
		{
			//                                    EnemyType SpawnCount
			Rows.Add(new GSEnemyIntroductionRow("Wave1", "", ""));
			Rows.Add(new GSEnemyIntroductionRow("Wave2", "Shooter", "1,2"));
			Rows.Add(new GSEnemyIntroductionRow("Wave3", "", ""));
			Rows.Add(new GSEnemyIntroductionRow("Wave4", "Spitter", "1,2"));
			Rows.Add(new GSEnemyIntroductionRow("Wave5", "", ""));
			Rows.Add(new GSEnemyIntroductionRow("Wave6", "Jetpack", "1,2"));
			Rows.Add(new GSEnemyIntroductionRow("Wave7", "", ""));
			Rows.Add(new GSEnemyIntroductionRow("Wave8", "Tank", "1"));
			Rows.Add(new GSEnemyIntroductionRow("Wave9", "", ""));
			Rows.Add(new GSEnemyIntroductionRow("Wave10", "", ""));
			Rows.Add(new GSEnemyIntroductionRow("Wave11", "", ""));
		}
	}
}
