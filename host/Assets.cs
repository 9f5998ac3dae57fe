/*
 * Creates at start-up, in code, the settings assets, prefabs, meshes, materials and audio clips
 * that the game loads by path, registering each one so later Resources.Load calls find it.
 * RegisterAll runs the steps in a fixed order. The collision matrix comes first. Next comes the
 * AudioClipSettings that every Clip call adds to, then the effect prefabs, which later steps load
 * back by path. Perks, structures, weapons, pickups and enemies follow. The only state kept
 * between calls is the clip cache and the current AudioClipSettings. The helpers at the end make
 * the single pieces (settings assets, inactive prefabs, particle systems, materials, box meshes),
 * and Icosphere builds the planet mesh by subdividing an icosahedron.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RALVONO.Pickup;
using RALVONO.Weapons;
using UnityEngine;
using static Host.Build;

namespace Host
{
    /// <summary>
    /// The Resources folder and the prefabs: what Resources.Load and the settings assets find. Prefabs are
    /// blank placeholders holding the game's components; enemies, bombs and weapons are in AssetsPrefabs.cs.
    /// </summary>
    public static partial class Assets
    {
        /// <summary>
        /// Clips keyed by name, so each name yields one AudioClip however often Clip is asked for
        /// it; RegisterAll clears it so that a new run adds its clips to the new settings asset.
        /// </summary>
        static readonly Dictionary<string, AudioClip> _clips = new Dictionary<string, AudioClip>();
        /// <summary>
        /// The AudioClipSettings that Clip adds every new clip to; it is null until RegisterAll
        /// assigns it, so Clip cannot run before that.
        /// </summary>
        static AudioClipSettings _audio;

        /// <summary>The unit icosphere of the planets (the planet object is scaled to its radius).</summary>
        public static Mesh Planet { get; private set; }

        /// <summary>The AudioManager's effect prefab (an AudioSource that does not play on awake), made once for all scenes.</summary>
        public static AudioSource AudioEffect { get; private set; }

        /// <summary>Fills the registry once, before the first scene.</summary>
        public static void RegisterAll()
        {
            CollisionMatrix();
            _clips.Clear(); // a second start (the tests) lists its clips in its new AudioClipSettings
            // Must come before the first Clip call below, because Clip writes into this asset's
            // Settings.
            _audio = Asset<AudioClipSettings>("AudioClipSettings");
            _audio.MenuButtonHoverEnter = Clip("MenuHoverEnter");
            _audio.MenuButtonHoverExit = Clip("MenuHoverExit");
            _audio.MenuButtonClick = Clip("MenuClick");
            // Prefab leaves the object inactive, so this source exists as a template and plays
            // nothing itself.
            AudioEffect = Prefab("AudioEffect").AddComponent<AudioSource>();
            AudioEffect.playOnAwake = false;
            // Four subdivisions give 10 * 4^4 + 2 = 2562 vertices and 20 * 4^4 = 5120 triangles.
            Planet = Icosphere(4);
            Asset<PathFindingManager>("PathFindingManager");
            Asset<MeshUVScaleSettings>("MeshUVScaleSettings");
            Asset<DG.Tweening.Core.DOTweenSettings>("DOTweenSettings");
            // These two clips are made two units long; because Clip caches by name, any later
            // request for the same names returns these clips and ignores its own length.
            Asset<FunnyCommanderLinesConfig>("FunnyCommanderLinesConfig").Set("_lines", new[] { Clip("CommanderFunny1", 2), Clip("CommanderFunny2", 2) });
            Resources.Register("Skybox", Mat("Skybox"));
            // Text files in a Resources folder beside the program are registered by file name
            // without extension, so Resources/Foo.txt loads as "Foo"; a missing folder is skipped.
            var dir = Path.Combine(AppContext.BaseDirectory, "Resources");
            if (Directory.Exists(dir))
                foreach (var file in Directory.GetFiles(dir, "*.txt"))
                    Resources.Register(Path.GetFileNameWithoutExtension(file), new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) });

            // The effect prefabs must be registered before every Resources.Load of "Effects/..."
            // below, including those in Weapons and Enemies.
            foreach (var r in THResources.Effects.GetContents())
            {
                var path = (string)Get(r, "_path");
                // Substring(8) drops the first eight characters, so a path of the form
                // "Effects/Name" gives the prefab the name "Name" while it is registered under the
                // full path.
                Fx(Prefab(path.Substring(8), path));
            }
            foreach (var name in new[] { "FXEnvironmentDestruction", "FXEnvironmentDestructionMenu" }) // structures' and the menu rock's debris
            {
                var destruction = Resources.Load<GameObject>("Effects/" + name);
                // Each of the three children gets its own one-second, non-looping particle system,
                // next to the main one on the root.
                destruction.AddComponent<LevelStructureDestroyParticle>().Set("_mainParticles", destruction).Set("_rockParticles", Fx(Go("Rocks", destruction.transform)))
                    .Set("_templeParticles", Fx(Go("Temple", destruction.transform))).Set("_plantParticles", Fx(Go("Plants", destruction.transform)));
            }
            Resources.Load<GameObject>("Effects/FXLightningPropagation").AddComponent<LightningPropagation>();
            var blood = Resources.Load<GameObject>("Effects/FXEnemyMeleeDeathDecal"); // a melee enemy's blood turns the footsteps red
            // This layer collides only with the two player layers (see CollisionMatrix), so only
            // the player can touch this decal's trigger.
            blood.layer = BombTriggerLayer;
            blood.Trigger(2);
            blood.AddComponent<BloodSplatterTrigger>();

            // Three fog setups, each pairing a fog colour with a planet colour.
            Asset<MaterialSettings>("MaterialSettings").Set("_levelStructureMaterial", Mat("LevelStructure")).Set("_levelStructureBatchMaterial", Mat("LevelStructureBatch"))
                .Set("_planetMaterial", Mat("Planet")).Set("_fogmapSetups", new List<MaterialSettings.FogmapSetup>
                {
                    new MaterialSettings.FogmapSetup { FogColor = new Color(0.4f, 0.6f, 0.9f), PlanetColor = new Color(0.5f, 0.8f, 0.4f) },
                    new MaterialSettings.FogmapSetup { FogColor = new Color(0.9f, 0.5f, 0.3f), PlanetColor = new Color(0.8f, 0.6f, 0.3f) },
                    new MaterialSettings.FogmapSetup { FogColor = new Color(0.6f, 0.3f, 0.8f), PlanetColor = new Color(0.4f, 0.4f, 0.8f) },
                });
            var decal = Prefab("CraterDecal");
            Rend(decal);
            // The crater decal list holds this single prefab, with its box mesh and its own
            // material.
            Asset<CraterSetup>("CraterSetup").Set("_craterDecals", new[] { decal });
            // Acid and AcidBig differ only in name, path and particle duration (2 or 3).
            foreach (var (name, large) in new[] { ("Acid", false), ("AcidBig", true) })
            {
                var acid = Prefab(name, "Prefabs/" + name);
                acid.AddComponent<Acid>();
                acid.Trigger(1); // the pool
                Fx(Go("AcidParticles", acid.transform), large ? 3 : 2);
            }
            // These builders load effect prefabs registered above, so they stay after the effects
            // loop.
            Perks();
            Structures();
            Weapons();
            Pickups();
            Enemies();
        }

        // The 18 perks, named as their types (the language keys are Perk.<name>.*), with a mesh each.
        static void Perks()
        {
            // Reflection finds every concrete subclass of PerkBase in its assembly. A new perk
            // class therefore gets an instance, a mesh named "Perk" plus its type name and the
            // path "Perks/<type name>" without any change here.
            foreach (var type in typeof(PerkBase).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(PerkBase)) && !t.IsAbstract))
            {
                var perk = (PerkBase)ScriptableObject.CreateInstance(type);
                perk.name = type.Name;
                perk.Set("_mesh", Box("Perk" + type.Name)).Set("_name", type.Name);
                Resources.Register("Perks/" + type.Name, perk);
            }
            // Values the perks need beyond the code's defaults.
            Resources.Load<MoreHealthPerk>("Perks/MoreHealthPerk").Set("_additionalHP", 30);
            Resources.Load<CombatJetpack>("Perks/CombatJetpack").Set("_jetpackTouchDamage", 20f).Set("_jetpackActiveDamageMultiplier", 1.5f);
            Resources.Load<FasterJetpackRefuel>("Perks/FasterJetpackRefuel").Set("_jetpackUpgradeColor", new Color(1, 0.8f, 0.2f));
            Resources.Load<BiggerDefuseRadius>("Perks/BiggerDefuseRadius").Set("_circularBarMaterial", Mat("DefuseBarBig"));
        }

        // Level structures: big, small, special (a crater on an event), fillers and the blocker at the player's start.
        static void Structures()
        {
            // One shared mesh holder prefab whose box filter and renderer go to the
            // LevelStructureManager.
            var holder = Prefab("MeshHolder");
            var (filter, renderer) = Rend(holder);
            Asset<LevelStructureManager>("LevelStructureManager").Set("_meshHolderPrefab", holder.AddComponent<LevelStructureMeshRenderer>()
                .Set("_filter", filter).Set("_renderer", renderer)).Set("_environmentMaterial", Mat("Environment"));
            // The LevelStructureAsset paths, taken in turn by S below.
            var paths = THResources.StructureAssets.GetContents().Select(r => (string)Get(r, "_path")).ToList();
            int next = 0;
            // Builds one structure prefab. Its asset comes from the next path in turn; parts
            // decides both the number of collider parts and the number of meshes.
            LevelStructure S(string name, float radius, int parts, bool special = false, bool plants = false)
            {
                // The index wraps around the path list, so with more structures than paths the
                // paths repeat. An empty list makes the modulo throw.
                var asset = Asset<LevelStructureAsset>(paths[next++ % paths.Count]);
                // 1 << parts meshes, so Mountain with 3 parts gets eight boxes, Mountain_0 to
                // Mountain_7, each of size radius.
                var meshes = Enumerable.Range(0, 1 << parts).Select(i => Box(name + "_" + i, radius)).ToList();
                asset.Set("_meshes", meshes).Set("_subsetCount", 1).Set("_partsPerSubset", parts);
                var go = Prefab(name);
                var placement = Go("Placement", go.transform);
                var blocker = Go<SphereCollider>("PlacementBlocker", placement.transform);
                blocker.radius = radius;
                // The placement blocker carries its radius but is made disabled.
                blocker.enabled = false;
                for (int i = 0; i < parts; i++)
                {
                    // Plant parts go on the Destroyable layer with trigger colliders and a
                    // PlantMarker; other parts are solid on CollisionObjects.
                    var part = Go<DestructibleMarker>("Part" + i, placement.transform, plants ? "Destroyable" : "CollisionObjects");
                    // Parts are spread evenly along x, centred on the placement. For Mountain
                    // (radius 25, 3 parts), x is -8.33, 0 and 8.33, at z = 1.
                    part.transform.localPosition = new Vector3((i - (parts - 1) / 2f) * radius / parts, 0, 1);
                    var box = part.gameObject.AddComponent<BoxCollider>();
                    // Each part box is radius / parts wide and high and 3 deep, so the parts meet
                    // without overlapping.
                    box.size = new Vector3(radius / parts, radius / parts, 3);
                    box.isTrigger = plants;
                    if (plants) part.gameObject.AddComponent<PlantMarker>();
                    Rend(Go("Mesh", part.transform));
                }
                var structure = go.AddComponent<LevelStructure>().Set("_structureAsset", asset).Set("_placementBlocker", new[] { blocker }).Set("_placementObject", placement.transform);
                if (plants) structure.Set("_destructionParticleMask", LevelStructure.DestructionParticles.Plants);
                if (special) go.AddComponent<SpecialDestructible>();
                return structure;
            }
            // Made before the lists below, so it takes the first structure asset path.
            var crack = S("LavaCrack", 3, 1); // a filler whose crack sits on one of its anchors, picked anew each time
            var anchors = Enumerable.Range(0, 3).Select(i => Go("Anchor" + i, crack.transform).transform).ToArray();
            // Anchors at x = -1, 0 and 1 relative to the crack structure.
            for (int i = 0; i < anchors.Length; i++) anchors[i].localPosition = new Vector3(i - 1, 0, 0);
            var crackMesh = Go("Crack", crack.transform);
            Rend(crackMesh);
            // The crack mesh and the anchors are handed over as the object to place and the
            // positions it may take.
            crack.gameObject.AddComponent<EnviObjectPosition>().Set("_objectToPlace", crackMesh.transform).Set("_positions", anchors);
            var blockerPrefab = Prefab("PlayerBlocker");
            var at = Go("Placement", blockerPrefab.transform);
            var sphere = Go<SphereCollider>("PlacementBlocker", at.transform);
            // The player blocker is only a disabled sphere of radius 20; its LevelStructure gets
            // no structure asset or meshes.
            sphere.radius = 20;
            sphere.enabled = false;
            // The S calls run left to right as arguments, which fixes which path each structure
            // takes: Mountain gets the second, TempleComplex the third, and so on.
            Asset<LevelGenerationSetup>("LevelGenerationSetup")
                .Set("_bigStructures", new List<LevelStructure> { S("Mountain", 25, 3), S("TempleComplex", 22, 4) })
                .Set("_smallStructures", new List<LevelStructure> { S("Temple", 10, 2), S("RockPass", 9, 2), S("Monoliths", 8, 3), S("Village", 12, 2), S("Bridge", 8, 2) })
                .Set("_specialDestructibles", new List<LevelStructure> { S("HighTemple", 10, 2, true), S("FortKnox", 10, 2, true), S("StoneHenge", 10, 2, true) })
                .Set("_smallFillers", new List<LevelGenerationSetup.SmallFiller>
                {
                    new LevelGenerationSetup.SmallFiller { LevelStructure = S("SmallRock", 3, 1) },
                    new LevelGenerationSetup.SmallFiller { LevelStructure = S("GroundPlantSmall", 3, 1, plants: true) },
                    new LevelGenerationSetup.SmallFiller { LevelStructure = crack },
                })
                .Set("_playerBlocker", blockerPrefab.AddComponent<LevelStructure>().Set("_placementBlocker", new[] { sphere }).Set("_placementObject", at.transform));
        }

        // Pickups: the weapon pickup and the health pickups keyed by amount (GSHealth: 10, 25, 50).
        static void Pickups()
        {
            // Every pickup shares this shape: a sphere collider, a body that does not rotate,
            // planet gravity, and a collect sound named after the pickup.
            T Pickup<T>(string name) where T : PickupBase
            {
                // The Pickup layer collides only with Ground and Pickup (see CollisionMatrix).
                var go = Prefab(name, null, "Pickup");
                go.AddComponent<SphereCollider>();
                go.AddComponent<Rigidbody>().freezeRotation = true;
                go.AddComponent<PlanetGravity>();
                // For example, "HealthPickup25" gets the clip "HealthPickup25Collect".
                return go.AddComponent<T>().Set("_onCollectSound", Clip(name + "Collect"));
            }
            var weapon = Pickup<WeaponPickup>("WeaponPickup");
            weapon.Set("_meshFilter", Rend(Go("Mesh", weapon.transform)).filter);
            var health = new PickupSetup.HealthPickupDictionary();
            // Health pickups are keyed by the amount in their name: 10, 25 and 50.
            foreach (var amount in new[] { 10, 25, 50 }) health.Add(amount, Pickup<HealthPickup>("HealthPickup" + amount));
            Asset<PickupSetup>("PickupSetup").Set("_weaponPickupPrefab", weapon).Set("_energyPickupPrefab", Pickup<EnergyPickup>("EnergyPickup")).Set("_healthPickups", health);
        }

        // Helpers, also for the scene builders.

        /// <summary>A placeholder clip, made once per name and listed in AudioClipSettings (volume 1).</summary>
        public static AudioClip Clip(string name, float length = 1)
        {
            // A cached name returns the earlier clip, with its earlier length, whatever length is
            // passed now.
            if (_clips.TryGetValue(name, out var clip)) return clip;
            _clips[name] = clip = AudioClip.Create(name, length);
            // Each new clip gets a default settings holder in the current AudioClipSettings, so
            // _audio must be set.
            _audio.Settings.Add(clip, new AudioClipSettings.AudioClipSettingsHolder());
            return clip;
        }

        /// <summary>
        /// Numbered from 1: Clips("ShootShotgun", 2) gives "ShootShotgun1" and "ShootShotgun2".
        /// </summary>
        public static AudioClip[] Clips(string name, int count) => Enumerable.Range(1, count).Select(i => Clip(name + i)).ToArray();

        /// <summary>A settings asset, made as ScriptableObject.CreateInstance does, registered at the path.</summary>
        public static T Asset<T>(string path) where T : ScriptableObject
        {
            var asset = ScriptableObject.CreateInstance<T>();
            // The name is the last path segment, so "Perks/MoreHealthPerk" is named
            // "MoreHealthPerk"; with no '/' LastIndexOf gives -1 and the whole path is kept.
            asset.name = path.Substring(path.LastIndexOf('/') + 1);
            Resources.Register(path, asset);
            return asset;
        }

        /// <summary>A prefab asset: an inactive GameObject kept out of the scenes (so nothing runs on it).</summary>
        public static GameObject Prefab(string name, string path = null, string layer = null)
        {
            var go = Go(name, null, layer);
            // Made inactive, so components added afterwards get no Awake or OnEnable on the
            // template itself.
            go.SetActive(false);
            Resources.Register(path, go);
            return go;
        }

        /// <summary>A short particle system that does not loop (plays when enabled, as Unity's default).</summary>
        public static ParticleSystem Fx(GameObject go, float duration = 1)
        {
            var ps = go.AddComponent<ParticleSystem>();
            var main = ps.main;
            main.loop = false;
            main.duration = duration;
            // The particles live 0.5 whatever the duration.
            main.startLifetime = 0.5f;
            return ps;
        }

        /// <summary>A looping particle system that waits to be played.</summary>
        public static ParticleSystem Ps(string name, Transform parent)
        {
            var ps = Go<ParticleSystem>(name, parent);
            var main = ps.main;
            // Looping but not playing on awake, so code must call Play.
            main.playOnAwake = false;
            main.loop = true;
            return ps;
        }

        /// <summary>
        /// Each call makes a new Standard material, so objects built with Rend never share one.
        /// </summary>
        public static Material Mat(string name) => new Material(Shader.Find("Standard")) { name = name };

        /// <summary>A mesh filter (a box) and a renderer with its own material on the object.</summary>
        public static (MeshFilter filter, MeshRenderer renderer) Rend(GameObject go)
        {
            var filter = go.AddComponent<MeshFilter>();
            // The box and the material are both named after the object.
            filter.sharedMesh = Box(go.name);
            var renderer = go.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = Mat(go.name);
            return (filter, renderer);
        }

        public static Mesh Box(string name, float size = 1)
        {
            var v = new Vector3[8];
            // Bits 0, 1 and 2 of i choose the x, y and z sign of the corner: i = 5 (binary 101)
            // gives (0.5, -0.5, 0.5) * size.
            for (int i = 0; i < 8; i++) v[i] = new Vector3((i & 1) - 0.5f, (i >> 1 & 1) - 0.5f, (i >> 2 & 1) - 0.5f) * size;
            // Twelve triangles, two for each of the six faces.
            return new Mesh { name = name, vertices = v, triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 } };
        }

        /// <summary>A unit sphere of evenly spread vertices (10 * 4^n + 2 of them), white vertex colours.</summary>
        static Mesh Icosphere(int subdivisions)
        {
            // The golden ratio: the twelve points (±1, ±t, 0) and their cyclic shifts are the
            // corners of a regular icosahedron.
            float t = (1 + Mathf.Sqrt(5)) / 2;
            var v = new List<Vector3>
            {
                new Vector3(-1, t, 0), new Vector3(1, t, 0), new Vector3(-1, -t, 0), new Vector3(1, -t, 0), new Vector3(0, -1, t), new Vector3(0, 1, t),
                new Vector3(0, -1, -t), new Vector3(0, 1, -t), new Vector3(t, 0, -1), new Vector3(t, 0, 1), new Vector3(-t, 0, -1), new Vector3(-t, 0, 1),
            }.Select(p => p.normalized).ToList();
            // The twenty faces of the icosahedron, three indices each.
            var f = new List<int> { 0, 11, 5, 0, 5, 1, 0, 1, 7, 0, 7, 10, 0, 10, 11, 1, 5, 9, 5, 11, 4, 11, 10, 2, 10, 7, 6, 7, 1, 8,
                3, 9, 4, 3, 4, 2, 3, 2, 6, 3, 6, 8, 3, 8, 9, 4, 9, 5, 2, 4, 11, 6, 2, 10, 8, 6, 7, 9, 8, 1 };
            // Each pass splits every triangle into four, adding one vertex per edge.
            for (int s = 0; s < subdivisions; s++)
            {
                // The midpoint cache is rebuilt per pass, so an edge shared by two triangles gets
                // a single new vertex.
                var mid = new Dictionary<long, int>();
                int Mid(int a, int b)
                {
                    // The key ignores edge direction, so (a, b) and (b, a) find the same midpoint;
                    // it stays unique while indices remain below 100000.
                    long key = Math.Min(a, b) * 100000L + Math.Max(a, b);
                    // The midpoint is pushed out to the unit sphere, so every vertex keeps length
                    // 1.
                    if (!mid.TryGetValue(key, out var i)) { mid[key] = i = v.Count; v.Add((v[a] + v[b]).normalized); }
                    return i;
                }
                var g = new List<int>();
                for (int i = 0; i < f.Count; i += 3)
                {
                    int a = f[i], b = f[i + 1], c = f[i + 2], ab = Mid(a, b), bc = Mid(b, c), ca = Mid(c, a);
                    // Three corner triangles and the middle one, all keeping the winding of the
                    // parent.
                    g.AddRange(new[] { a, ab, ca, b, bc, ab, c, ca, bc, ab, bc, ca });
                }
                f = g;
            }
            // On a unit sphere each vertex is its own outward normal, so the positions are reused
            // as normals.
            return new Mesh { name = "Planet", vertices = v.ToArray(), triangles = f.ToArray(), normals = v.ToArray(), colors32 = v.Select(p => new Color32(255, 255, 255, 255)).ToArray() };
        }
    }
}
