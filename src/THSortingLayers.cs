/// <summary>
/// Sorting layer ids, in the form TypeSafe generates beside THResources.
/// </summary>
public static class THSortingLayers {
	public const int HealthBars = 1;
}
