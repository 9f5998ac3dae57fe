/// <summary>
/// Outcome of a path request, either success or error.
/// </summary>
public enum NavPathResult
{
	Success,
	Error
}
