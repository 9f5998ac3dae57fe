/// <summary>
/// Scene singleton whose transform is the bomb marker canvas.
/// </summary>
public class BombMarkerCanvas : THUtils.Singleton<BombMarkerCanvas> {
    
}
