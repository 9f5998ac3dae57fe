namespace Google2u
{
	/// <summary>
	/// Settings table. AdditionalPickupMultiplier: the pickup timer's speed while a pickup of that
	/// kind still lies on the ground.
	/// </summary>
	public sealed class GSSettings : GSTable<GSSettingsRow, GSSettings.rowIds>
	{
		public enum rowIds {
			AdditionalPickupMultiplier
		};

		public static GSSettings Instance { get; } = new GSSettings();

		private GSSettings()
		{
			Rows.Add(new GSSettingsRow("AdditionalPickupMultiplier", "0.5"));
		}
	}
}
