/*
 * Turns on a preassigned bomb object whenever SpawnBomb is called.
 */
using UnityEngine;

public class FirstWaveAnimEvent : MonoBehaviour
{
    [SerializeField]
    private GameObject _firstBomb;

    public void SpawnBomb()
    {
        _firstBomb.SetActive(true);
    }
}
