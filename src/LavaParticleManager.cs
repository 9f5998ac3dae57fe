/*
 * Declares a component whose Start and Update methods do nothing.
 */
using UnityEngine;

public class LavaParticleManager : MonoBehaviour
{

    void Start()
    {

    }

    void Update()
    {

    }
}
