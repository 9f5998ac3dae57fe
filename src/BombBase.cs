/*
 * Holds a bomb's scene references and exposes them through read-only properties: the defuse bar,
 * anchor, spark particle, collider, light end marker and the holder for flying particles. Only the
 * animator is looked up at runtime and cached, while the flying particles are loaded from
 * resources on every read.
 */
using AdvancedInspector;
using UnityEngine;

public class BombBase : MonoBehaviour {

    [SerializeField]
    Transform _flyingParticlesHolder; //Used to start flying particles after bomb is thrown 

    [SerializeField]
    CircularBar _defuseBar;

    [SerializeField]
    Transform _lightEndMarker;

    [SerializeField]
    Transform _defuseParent; //Anchor of the bomb

    [SerializeField]
    ParticleSystem _defuseParticle; //Used for "sparks" effect

    [SerializeField]
    GameObject _defuseCollider;

    /// <summary>
    /// Sized to three in the inspector, one holder per progress threshold.
    /// </summary>
    [SerializeField]
    [Collection(CollectionDisplay.List, Size = 3, ExpandElements = true)]
    [Help(HelpType.Info, HelpPosition.After, "First item is 25%, second 50%, last 75%")]
    DefuseEffectsHolder[] _defuseEffects;

    [System.Serializable]
    public class DefuseEffectsHolder {
        public GameObject Deactivate;
        [HideInInspector]
        public bool Done;
        public ParticleSystem ParticlePrefab;
        public AudioClip Sound;
    } 

    Animator _bombAnimator;

    public Animator BombAnimator {
        get {
            // Unity's bool check also catches a destroyed animator. If no animator exists on this
            // object or its children, the result stays null and the search repeats on every call.
            if (!_bombAnimator) {
                _bombAnimator = GetComponentInChildren<Animator>();
            }
            return _bombAnimator;
        }
    }

    public CircularBar DefuseBar {
        get {
            return _defuseBar;
        }
    }

    public GameObject DefuseCollider {
        get {
            return _defuseCollider;
        }
    }

    public DefuseEffectsHolder[] DefuseEffects {
        get {
            return _defuseEffects;
        }
    }

    public Transform DefuseParent {
        get {
            return _defuseParent;
        }
    }

    public ParticleSystem FlyingParticles {
        get {
            // Returns the component on the loaded resource, not a scene instance, and repeats the
            // load on each read.
            return THResources.Effects.FXBombThruster.Load().GetComponent<ParticleSystem>();
        }
    }

    public Transform FlyingParticlesHolder {
        get {
            return _flyingParticlesHolder;
        }
    }

    public Transform LightEndMarker {
        get {
            return _lightEndMarker;
        }
    }

    public ParticleSystem DefuseParticle {
        get {
            return _defuseParticle;
        }
    }
}
