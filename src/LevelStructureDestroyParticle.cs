/*
 * Plays a pooled destruction effect: each sub-system's emission is turned on or off by a bit in
 * the mask, enabled ones emit from the given mesh, and after the main system's duration the object
 * goes back to the particle pool.
 */
using THUtils;

using UnityEngine;

public class LevelStructureDestroyParticle : MonoBehaviour
{
    [SerializeField] private ParticleSystem _mainParticles;
    [SerializeField] private ParticleSystem _rockParticles;
    [SerializeField] private ParticleSystem _templeParticles;
    [SerializeField] private ParticleSystem _plantParticles;

    public void Play(LevelStructure.DestructionParticles mask, Mesh emissionShape)
    {
        SetEnabled(_rockParticles, (mask & LevelStructure.DestructionParticles.Rocks) > 0, emissionShape);
        SetEnabled(_templeParticles, (mask & LevelStructure.DestructionParticles.Temple) > 0, emissionShape);
        SetEnabled(_plantParticles, (mask & LevelStructure.DestructionParticles.Plants) > 0, emissionShape);

        _mainParticles.Play();
        this.DelayExec(_mainParticles.duration, () => PathologicalGames.PoolManager.Particles.Despawn(transform), false);
    }

    private void SetEnabled(ParticleSystem particleSystem, bool active, Mesh shape)
    {
        // Particle modules act as handles on the system, so setting values through these local
        // copies changes the system itself.
        ParticleSystem.EmissionModule emissionModule = particleSystem.emission;
        emissionModule.enabled = active;

        if (!active)
            return;

        ParticleSystem.ShapeModule shapeModule = particleSystem.shape;
        shapeModule.mesh = shape;
    }
}
