/*
 * Checks level generation, crater destruction and pathfinding in the running game. Each test loads
 * a scene through the GameTest base, then inspects singletons such as WaveManager, CraterManager
 * and PathFindingManager. Structures are collected from the children of the "Level" object. Path
 * and blocker requests go to the pathfinding manager and are answered later, so the tests wait on
 * a worker condition before asserting.
 */
using System.Collections.Generic;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class WorldTests : GameTest
    {
        /// <summary>
        /// The J08 endpoints lie on a sphere of this radius.
        /// </summary>
        const float R = World.PlanetRadius;

        /// <summary>
        /// The query runs on each call, so the list reflects the scene as it is at that moment.
        /// </summary>
        static List<LevelStructure> Structures() => Find("Level").GetComponentsInChildren<LevelStructure>().ToList();

        [Fact]
        public void J06_level_generation_places_structures_apart_and_bakes_them_into_the_grid()
        {
            LoadGenerated(2);
            var player = PhysicsPlayer.Instance.transform.position;
            var placed = Structures();
            // Instantiated prefabs carry a "(Clone)" suffix, so a big structure is matched by its
            // prefab's name plus that suffix.
            var big = placed.First(s => LevelGenerationSetup.Instance.BigStructuresPrefabs.Any(p => s.name == p.name + "(Clone)"));
            // An angle under 1 degree to the negated player position puts the structure at the
            // antipodal point of the sphere.
            Assert.True(Vector3.Angle(big.PlacementObject.position, -player) < 1, "the big structure stands opposite the player");
            Assert.Contains(placed, s => s.name == "PlayerBlocker(Clone)" && Vector3.Distance(s.PlacementObject.position, player) < 0.1f);
            // A special destructible for each event that destroys one (waves 0 and 2; wave 3's has NoDestruction), a 30-unit no-bomb zone on it.
            var events = (List<WaveManager.SpecialDestructionSettings>)Build.Get(WaveManager.Instance, "_specialDestructibleEvents");
            Assert.Equal(new[] { true, true, false }, events.Select(e => e.SpawnedObjectPositionHolder != null));
            foreach (var e in events.Take(2))
            {
                // Single needs exactly one structure whose crater position equals the event's
                // holder position; Unity's Vector3 equality is approximate, not bitwise.
                var special = placed.Single(s => s.GetComponent<SpecialDestructible>() is SpecialDestructible d && d.CraterPosition == e.SpawnedObjectPositionHolder.position);
                Assert.Equal(30, special.GetComponentsInChildren<SphereCollider>().Single(c => c.name == "NoBombSpawn").radius);
            }
            // More than 10 structures keeps the pairwise check below from passing on a nearly
            // empty level.
            Assert.True(placed.Count > 10, placed.Count + " structures");
            // Each later structure went where the free distance exceeded its blocker: no two blockers overlap.
            for (int i = 0; i < placed.Count; i++)
                for (int j = i + 1; j < placed.Count; j++)
                    Assert.True(Vector3.Distance(placed[i].GetPlacementBlockerPosition(0), placed[j].GetPlacementBlockerPosition(0))
                        >= placed[i].GetPlacementBlockerRadius(0) + placed[j].GetPlacementBlockerRadius(0) - 0.01f, placed[i].name + " overlaps " + placed[j].name);
            // The structures' parts are baked into the pathfinding grid (CollisionObjects, within 3 units).
            int solid = LayerMask.GetMask("CollisionObjects");
            // First throws if no part sits on CollisionObjects, which fails the test.
            var part = placed.SelectMany(s => s.GetComponentsInChildren<DestructibleMarker>()).First(m => m.gameObject.layer == LayerMask.NameToLayer("CollisionObjects"));
            var nodes = PathFindingManager.Instance.NodeGrid;
            // Six units gives slack beyond the 3-unit bake, because the nearest node may not sit
            // right on the part.
            Assert.Contains(nodes, n => (n.CollisionMask & solid) != 0 && Vector3.Distance(n.Position, part.transform.position) < 6);
            // A free node must exist too, so a grid marked solid everywhere fails.
            Assert.Contains(nodes, n => (n.CollisionMask & solid) == 0);
        }

        [Fact]
        public void J07_a_crater_destroys_the_structure_parts_under_it()
        {
            LoadGenerated(2);
            // Special destructibles and structures already in a crater are excluded, and more than
            // one part is required so several destructions are checked.
            var structure = Structures().First(s => s.GetComponent<SpecialDestructible>() == null && s.GetComponentsInChildren<DestructibleMarker>().Length > 1
                && !CraterManager.Instance.IsPositionInCrater(s.PlacementObject.position));
            var parts = structure.GetComponentsInChildren<DestructibleMarker>();
            var mesh = structure.GetComponentInChildren<LevelStructureMeshRenderer>().GetComponent<MeshFilter>();
            Assert.NotNull(mesh.sharedMesh);
            CraterManager.Instance.SpawnCraterInstant(structure.PlacementObject.position);
            // One run advances the game so the crater's destruction is processed.
            Run(1);
            // Unity's bool conversion on an object turns false once that object is destroyed.
            Assert.All(parts, p => Assert.False(p));
            Assert.Null(mesh.sharedMesh); // the mesh for "no part left"
            Assert.False(mesh.GetComponent<MeshRenderer>().enabled);
            // Destruction also spawns an active particle effect object.
            Assert.Contains(Host.Screen.Objects(), g => g.activeInHierarchy && g.name.StartsWith("FXEnvironmentDestruction") && g.GetComponent<LevelStructureDestroyParticle>() != null);
        }

        [Fact]
        public void J08_an_enemy_path_request_goes_around_a_crater_blocker()
        {
            Load("Tutorial");
            // The start is at the pole, the target is on the equator, and the middle is the
            // 45-degree point on the great circle between them.
            Vector3 from = new Vector3(0, R, 0), to = new Vector3(R, 0, 0), middle = new Vector3(1, 1, 0).normalized * R;
            const int mask = 2560; // an enemy's pathfinding layers: CollisionObjects and Craters
            NavPath Request()
            {
                NavPath found = null;
                var requester = PhysicsPlayer.Instance; // any MonoBehaviour stands for the enemy
                // The callback stores the result, and the wait below polls until it arrives.
                PathFindingManager.Instance.ScheduleRequest(new NavPathRequest(from, to, p => found = p, mask, 0, requester, requester.transform));
                WaitForWorker(() => found != null, "the path");
                return found;
            }

            var direct = Request();
            Assert.Equal(NavPathResult.Success, direct.Result);
            // The first waypoint is snapped to a grid node, so it is compared by angle; the last
            // waypoint is the exact target.
            Assert.True(Vector3.Angle(direct.Waypoints[0], from) < 5);
            Assert.Equal(to, direct.Waypoints.Last());
            // The direct path passes near the middle, so a blocker there must force a detour.
            Assert.Contains(direct.Waypoints, w => Vector3.Distance(w, middle) < 20);

            PathFindingManager.Instance.ScheduleRequest(new BlockerRequest(middle, 20, LayerMask.GetMask("Craters"), BlockerRequest.Operation.Add));
            var around = Request();
            Assert.Equal(NavPathResult.Success, around.Result);
            Assert.DoesNotContain(around.Waypoints, w => Vector3.Distance(w, middle) < 20);
            // Consecutive waypoints closer than 10 units show the path follows neighbouring grid
            // nodes instead of jumping over the blocker.
            for (int i = 1; i < around.Waypoints.Length - 1; i++)
                Assert.True(Vector3.Distance(around.Waypoints[i - 1], around.Waypoints[i]) < 10, "neighbouring nodes"); // grid steps

            // A node baked on two layers keeps the other layer's bit when one layer's collider is destroyed.
            var grid = PathFindingManager.Instance;
            // A node with an empty mask makes the two test boxes its only source of bits.
            var node = grid.NodeGrid.First(n => n.CollisionMask == 0);
            Collider Box(string layer)
            {
                var box = Build.Go<BoxCollider>(layer, null, layer);
                box.transform.position = node.Position;
                return box;
            }
            var solid = Box("CollisionObjects");
            Box("BossBombBlocker");
            // The step lets physics register the new colliders before they are baked.
            Step();
            foreach (var (layer, radius) in new[] { ("CollisionObjects", 3), ("BossBombBlocker", 12) }) // as the level bakes them
                grid.BakeCollisionMaskIntoGrid(LayerMask.NameToLayer(layer), LayerMask.GetMask(layer), radius);
            grid.DestroyCollider(solid);
            // Only the BossBombBlocker bit may remain once the CollisionObjects box is gone.
            WaitForWorker(() => node.CollisionMask == LayerMask.GetMask("BossBombBlocker"), "the other layer's bit alone");
        }
    }
}
