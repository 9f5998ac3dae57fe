/*
 * Plays a lava particle effect at crater positions, one after another. After each wave ends, it
 * collects the positions of the registered crater enemy colliders into a random bucket. The first
 * time any exist, it starts an endless loop that moves the system under a drawn crater and replays
 * it. Without a WaveManager it collects the positions once, half a second after Start.
 */
using System.Collections;
using System.Collections.Generic;
using AdvancedInspector;
using THUtils;
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class LavaParticle : MonoBehaviour
{
    private ParticleSystem _lavaParticle;

    [SerializeField]
    [RangeValue(0f, 10f)]
    private RangeFloat _waitDuration;

    private RandomBucket<Vector3> _craterPositions;

    private bool _initialized;

    void Start()
    {
        if(WaveManager.Instance != null)
        {
            WaveManager.Instance.WaveEnd += OnWaveEnd;
        }
        else
        {
            this.DelayExec(0.5f, () =>
            {
                OnWaveEnd(0);
            });
        }

        _lavaParticle = GetComponent<ParticleSystem>();
    }

    private void StartParticle()
    {
        StartCoroutine(DoParticles());
        _initialized = true;
    }

    private IEnumerator DoParticles()
    {
        while(true)
        {
            var nextLavaSpot = GetNextLavaSpot();

            // Up to ten redraws look for a spot less than 110 degrees away from the camera's
            // direction from the world origin; if none qualifies, the last draw is used.
            for(int iTry = 0; iTry < 10; ++iTry)
            {
                var angle = Vector3.Angle(CameraAbovePlayer.Instance.transform.position, nextLavaSpot);

                if(angle < 110f)
                    break;

                nextLavaSpot = GetNextLavaSpot();
            }


            // Places the system 12 units below the planet radius, facing outward along the spot's
            // direction.
            transform.position = nextLavaSpot.normalized * (PlanetMarker.Radius - 12);
            transform.rotation = Quaternion.LookRotation(transform.position);

            _lavaParticle.Stop();
            _lavaParticle.Play();
            // Waits for the system's duration plus a random extra time from _waitDuration.
            yield return new WaitForSeconds(_lavaParticle.duration + _waitDuration.RandomBetween());
        }
    }

    private void OnWaveEnd(int wave)
    {
        var craterPositions = new List<Vector3>();
        for(int i = 0; i < CraterManager.Instance.ActiveCraterEnemyCollider.Count; i++)
        {
            craterPositions.Add(CraterManager.Instance.ActiveCraterEnemyCollider[i].transform.position);
        }

        if(craterPositions.Count > 0)
        {
            _craterPositions = new RandomBucket<Vector3>(2, false, craterPositions);

            // Later waves only replace the bucket that the running loop draws from.
            if(!_initialized)
                StartParticle();
        }
    }

    private Vector3 GetNextLavaSpot()
    {
        return _craterPositions.Next;
    }
}
