// Stand-in for Path-o-logical's PoolManager (PathologicalGames) with the game's named pool shortcuts: pools are scene
// objects made on first use (Audio survives scene loads), Spawn reuses a despawned instance or instantiates one.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
    public static class PoolManager
    {
        public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();

        public static SpawnPool Audio => Pools["Audio"];
        public static SpawnPool Bombs => Pools["Bombs"];
        public static SpawnPool Enemies => Pools["Enemies"];
        public static SpawnPool Objects => Pools["Objects"];
        public static SpawnPool Particles => Pools["Particles"];
        public static SpawnPool Pickups => Pools["Pickups"];
        public static SpawnPool Projectiles => Pools["Projectiles"];
    }

    public sealed class SpawnPoolsDict
    {
        readonly Dictionary<string, SpawnPool> _pools = new Dictionary<string, SpawnPool>();

        // A pool destroyed by a scene load is made again on its next use.
        public SpawnPool this[string poolName]
        {
            get
            {
                if (_pools.TryGetValue(poolName, out var pool) && pool) return pool;
                var go = new GameObject(poolName + "Pool");
                if (poolName == "Audio") Object.DontDestroyOnLoad(go); // AudioManager, which survives loads, keeps it
                return _pools[poolName] = go.AddComponent<SpawnPool>();
            }
        }
    }

    public class SpawnPool : MonoBehaviour
    {
        readonly Dictionary<Transform, List<Transform>> _instances = new Dictionary<Transform, List<Transform>>();
        readonly HashSet<Transform> _spawned = new HashSet<Transform>();

        // Despawned instances wait under this transform.
        public Transform group => transform;

        public Transform Spawn(GameObject prefab) => Spawn(prefab.transform);
        public Transform Spawn(Transform prefab) => Spawn(prefab, Vector3.zero, Quaternion.identity, null);
        public Transform Spawn(Transform prefab, Transform parent) => Spawn(prefab, Vector3.zero, Quaternion.identity, parent);

        // Plays the source and despawns it once it has stopped playing.
        public AudioSource Spawn(AudioSource prefab, Vector3 pos, Quaternion rot, Transform parent)
        {
            var source = Spawn(prefab.transform, pos, rot, parent).GetComponent<AudioSource>();
            source.Play();
            StartCoroutine(DespawnWhenDone(source.transform, () => source.isPlaying));
            return source;
        }

        // Despawns the system once its particles are no longer alive.
        public ParticleSystem Spawn(ParticleSystem prefab, Vector3 pos, Quaternion rot, Transform parent)
        {
            var system = Spawn(prefab.transform, pos, rot, parent).GetComponent<ParticleSystem>();
            StartCoroutine(DespawnWhenDone(system.transform, () => system.IsAlive(true)));
            return system;
        }

        public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot, Transform parent)
        {
            if (!_instances.TryGetValue(prefab, out var list)) _instances[prefab] = list = new List<Transform>();
            list.RemoveAll(i => !i); // destroyed elsewhere
            Transform inst = list.Find(i => !_spawned.Contains(i));
            if (parent == null) parent = group;
            if (inst == null) list.Add(inst = Instantiate(prefab, pos, rot, parent)); // placed before its Awake/OnEnable
            else { inst.SetParent(parent, false); inst.position = pos; inst.rotation = rot; }
            _spawned.Add(inst);
            inst.gameObject.SetActive(true);
            return inst;
        }

        public bool IsSpawned(Transform instance) => _spawned.Contains(instance);

        // Deactivates the instance and puts it back under the group.
        public void Despawn(Transform instance)
        {
            if (!_spawned.Remove(instance))
            {
                Debug.LogWarning("SpawnPool " + name + ": " + instance.name + " was not spawned by this pool");
                return;
            }
            instance.gameObject.SetActive(false);
            instance.SetParent(group, false);
        }

        IEnumerator DespawnWhenDone(Transform instance, System.Func<bool> playing)
        {
            yield return null; // the caller starts it this frame
            while (instance && IsSpawned(instance) && playing()) yield return null;
            if (instance && IsSpawned(instance)) Despawn(instance);
        }
    }
}
