/// <summary>
/// Scene singleton whose transform sets the bombs' flight waypoint.
/// </summary>
public class BombFlyThroughPoint : THUtils.Singleton<BombFlyThroughPoint> {
}
