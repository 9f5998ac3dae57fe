// Stand-in for the Google VR SDK's Daydream controller (GvrController, GvrConnectionState). Stand-in only: every
// property has a public setter; the host sets them from its input each frame (the Down/Up flags for one frame only).
using UnityEngine;

public enum GvrConnectionState { Disconnected, Connected }

public static class GvrController
{
    // Touchpad position, 0..1 on each axis, (0.5, 0.5) at the centre.
    public static Vector2 TouchPos { get; set; } = new Vector2(0.5f, 0.5f);
    public static bool IsTouching { get; set; }
    public static bool ClickButtonDown { get; set; }
    public static bool ClickButtonUp { get; set; }
    public static bool AppButtonDown { get; set; }
    public static GvrConnectionState State { get; set; } = GvrConnectionState.Connected;
}
