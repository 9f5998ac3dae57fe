/// <summary>
/// States of a path request, from scheduled through in progress to done.
/// </summary>
public enum NavPathRequestStatus
{
	Sceduled,
	InProgress,
	Done
}
