/*
 * A click asks the material settings for a random fog map setup, passing true.
 */
using UnityEngine;
public class SwitchPlanetColorEasterEgg : MonoBehaviour
{
    public void Clicked()
    {
        MaterialSettings.Instance.SetRandomFogmapSetup(true);
    }
}
