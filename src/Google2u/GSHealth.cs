namespace Google2u
{
	/// <summary>
	/// Health table: the health pickup amounts and their drop weights.
	/// </summary>
	public sealed class GSHealth : GSTable<GSHealthRow, GSHealth.rowIds>
	{
		public enum rowIds {
			Small, Medium, Large
		};

		public static GSHealth Instance { get; } = new GSHealth();

		private GSHealth()
		{
			//                        HealthPoints DropProbability
			Rows.Add(new GSHealthRow("Small", "10", "0.5"));
			Rows.Add(new GSHealthRow("Medium", "25", "0.35"));
			Rows.Add(new GSHealthRow("Large", "50", "0.15"));
		}
	}
}
