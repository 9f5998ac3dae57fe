/*
 * Reacts to pointer presses on a scene object. A normal press emits a random 6 to 11 dust
 * particles at the pressed point, facing along the surface normal. Once a destructible object has
 * been pressed more than 20 times, it spawns a pooled rock-destruction effect built from its own
 * mesh and deactivates itself.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using static THResources;
using PathologicalGames;

public class DestroyableObject : MonoBehaviour, IPointerDownHandler
{
    [SerializeField] private ParticleSystem _dustParticles;
    [SerializeField] private bool _destructible;

    private int _clicked;

    public void OnPointerDown(PointerEventData eventData)
    {
        _clicked++;
        // The counter only grows, so the 21st press is the first that can destroy the object. A
        // non-destructible object always gets dust.
        if (_destructible && _clicked > 20)
        {
            var particle = PoolManager.Particles.Spawn(Effects.FXEnvironmentDestructionMenu.Load())
                .GetComponent<LevelStructureDestroyParticle>();
            particle.transform.position = transform.position;
            particle.transform.LookAt(transform.position + transform.up);
            // The effect is aimed along the object's up axis, then tilted 90 degrees about X, and
            // takes the object's world scale.
            particle.transform.localRotation *= Quaternion.Euler(90, 0, 0);
            particle.transform.localScale = transform.lossyScale;
            particle.Play(LevelStructure.DestructionParticles.Rocks, GetComponent<MeshFilter>().mesh);
            gameObject.SetActive(false);
        }
        else
        {
            _dustParticles.transform.position = eventData.pointerCurrentRaycast.worldPosition;
            _dustParticles.transform.LookAt(_dustParticles.transform.position + eventData.pointerCurrentRaycast.worldNormal);
            _dustParticles.Emit(Random.Range(6, 12));
        }
    }
}
