/*
 * Play tests of the wave's bombs, mines, craters, hazards and planet stability, each driving one
 * game through the host. A test loads MASTERscene, or a generated level in J33, and advances
 * simulated time with Step, Run, RunUntil or Play, giving each wait a time limit and a label.
 * Input comes as Cmd strings. Private fields are passed by name to Build.Get and Build.Set, which
 * lets a test jump to a wave's last seconds. The singletons are read through static properties,
 * and positions are checked on a sphere of radius R centred on the origin.
 */
using System.Linq;
using Google2u;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class BombTests : PlayTest
    {
        const float R = World.PlanetRadius;

        /// <summary>
        /// These are evaluated at each use, so after a Load they give whatever Instance then holds,
        /// not an object from an earlier scene.
        /// </summary>
        static WaveManager Waves => WaveManager.Instance;
        static BombSpawner Bombs => BombSpawner.Instance;

        /// <summary>MASTERscene until wave 0 is active, the player looking where the hint points.</summary>
        void StartWave0()
        {
            Load("MASTERscene");
            Play(() => Waves.CurrentWaveStatus == WaveManager.WaveStatus.Active, 20, "wave 0");
        }

        /// <summary>Puts the player on the surface at that direction (as a teleport would), standing upright.</summary>
        static void Teleport(Vector3 direction)
        {
            var p = PhysicsPlayer.Instance;
            // Scaling the normalized direction by R puts the player on the planet's surface,
            // whatever the length of the given vector, so a bomb's position can be passed straight
            // in.
            var at = direction.normalized * R;
            p.GetComponent<Rigidbody>().position = at;
            p.transform.position = at;
            // FromToRotation turns the player's up onto the outward normal at that point, so the
            // player stands upright on the curved surface.
            p.transform.rotation = Quaternion.FromToRotation(Vector3.up, at);
        }

        /// <summary>
        /// StartsWith lets instantiated copies, whose names get a suffix such as "(Clone)", be
        /// counted. Inactive objects are left out.
        /// </summary>
        static int Count(string prefix) => Host.Screen.Objects().Count(g => g.activeInHierarchy && g.name.StartsWith(prefix));

        [Fact]
        public void J28_commander_ship_comes_after_the_look_hint_and_starts_the_wave()
        {
            Load("MASTERscene");
            RunUntil(() => Find("LookLeftArrow") != null, 10, "the look-left hint");
            Assert.NotNull(Find("LookLeftText"));
            Assert.Null(Find("LookRightArrow"));
            // After two more seconds without a look, the wave is still held in the rotate-planet
            // status, so only the gaze command at 696 moves it on.
            Run(2);
            Assert.Equal(WaveManager.WaveStatus.WaveEndSpecialRotatePlanet, Waves.CurrentWaveStatus); // waits for the look
            Cmd("look", "GazeLeft");
            RunUntil(() => Find("CommanderImage") != null, 10, "the commander");
            Assert.Null(Find("LookLeftArrow"));
            var ship = CommanderShip.Instance;
            Assert.Same(CommanderShip.Mapping[0], ship.gameObject);
            var mover = ship.GetComponent<WhiteCat.Paths.MoveAlongPathWithSpeed>();
            // The distance is taken modulo the path length, so a mover that has gone past one lap
            // is still compared within a single lap.
            Assert.InRange(mover.distance % mover.path.length, 830, 900); // flew on to the end of its viewing window
            Assert.Equal(0, mover.speed);
            Assert.True(Find<AudioSource>("CommanderVoice").isPlaying);
            Assert.Equal(WaveManager.WaveStatus.WarmupBeforeWaveStart, Waves.CurrentWaveStatus);
            RunUntil(() => Count("EnviShip") > 0, 15, "a background ship");
        }

        [Fact]
        public void J29_bombs_fly_in_and_land_apart_on_free_nodes_with_markers()
        {
            StartWave0();
            WaitForBombsLanded(2, 30);
            var bombs = Bombs.ActiveBombs;
            Assert.Equal(2, bombs.Count);
            foreach (var b in bombs)
            {
                // Exact equality with a node's position means the bomb's landing spot was snapped
                // onto the pathfinding grid.
                Assert.Contains(PathFindingManager.Instance.NodeGrid, n => n.Position == b.transform.position);
                Assert.False(CraterManager.Instance.IsPositionInCrater(b.transform.position));
            }
            // A negative dot product of two points on a sphere centred at the origin puts them
            // more than 90 degrees apart.
            Assert.True(Vector3.Dot(bombs[0].transform.position, bombs[1].transform.position) < 0, "the second bomb lands on the other side");
            Step();
            Assert.DoesNotContain(Host.Screen.Objects(), g => g.name == "BombPath"); // each flight's path goes when it lands
            RunUntil(() => EnemySpawn.Instance.Active, 15, "the enemies after the last launch");
            // WaitForWorker is used because the grid blocker comes in later: every node within 8
            // units of the first bomb must get the 512 bit in its CollisionMask.
            WaitForWorker(() => PathFindingManager.Instance.NodeGrid.Where(n => Vector3.Distance(n.Position, bombs[0].transform.position) < 8).All(n => (n.CollisionMask & 512) != 0), "the bomb's blocker");
            Assert.True(Count("BombMarker") > 0);
        }

        [Fact]
        public void J30_standing_in_the_trigger_defuses_the_bomb()
        {
            StartWave0();
            WaitForBombsLanded(2, 30);
            var bomb = Bombs.ActiveBombs[0];
            Teleport(bomb.transform.position);
            // If 0.3 to 0.5 of the bar fills in 2 seconds, a steady fill ends at about 4 to 7
            // seconds in all, which the 5 more seconds at 742 allow.
            Run(2);
            Assert.Same(bomb, Bombs.ActiveBombs[0]);
            var parts = bomb.GetComponentInChildren<BombBase>();
            Assert.InRange(parts.DefuseBar.FillAmount, 0.3f, 0.5f);
            Assert.False(parts.DefuseEffects[0].Deactivate.activeSelf); // the first stage (25 %) popped off
            Assert.True(parts.DefuseEffects[1].Deactivate.activeSelf);
            RunUntil(() => !bomb.gameObject.activeSelf, 5, "the defuse");
            Assert.Equal(1, Bombs.DefusedBombs);
            Assert.Equal(1, Bombs.ActiveBombsRemaining);
            Assert.Equal("1", Find<TextMesh>("BombsLeftCount").text);
            // With one bomb still active, defusing this one leaves the wave running.
            Assert.Equal(WaveManager.WaveStatus.Active, Waves.CurrentWaveStatus);
        }

        [Fact]
        public void J31_when_the_timer_runs_out_the_bombs_blink_then_explode_into_craters()
        {
            StartWave0();
            WaitForBombsLanded(2, 30);
            // ToList copies the bombs now, so each one can still be checked after the explosions.
            var bombs = Bombs.ActiveBombs.ToList();
            float score = Waves.TotalScoreTime;
            // With 3.5 s left, Run(1) leaves 2.5 s, inside the last three seconds, when the blink
            // and the countdown loop play. The RunUntil below then waits for the timer to reach
            // zero.
            Build.Set(Waves, "_waveTimeElapsed", Waves.WaveLengthTime - 3.5f); // the wave's last seconds
            Run(1);
            Assert.All(bombs, b => Assert.True(((Animator)Build.Get(b, "_explosionWarnAnimator")).GetBool("Blink")));
            Assert.True(Playing("ThreeSecondsLoop"));
            RunUntil(() => Waves.CurrentWaveStatus == WaveManager.WaveStatus.WaitingOnEnemies, 3, "the explosion"); // the wave ends
            Assert.All(bombs, b => Assert.False(b.gameObject.activeSelf));
            Assert.Equal(0, Bombs.ActiveBombsRemaining);
            Assert.Equal(2, Count("FXExplosionBomb"));
            Run(1);
            Assert.All(bombs, b => Assert.Contains(b.transform.position, CraterManager.Instance.CraterPositions));
            Assert.True(Waves.PlanetStabilityLeft < 100);
            Assert.NotEqual(WaveManager.WaveStatus.GameOver, Waves.CurrentWaveStatus); // the planet holds
            Assert.Equal(0, Waves.DefuseBonusTime);
            // About 3.5 s of play pass after the score is read. The bonus was checked as 0 just
            // above, so the score gains only that time, between 3 and 4.
            Assert.InRange(Waves.TotalScoreTime - score, 3, 4); // only the time played
        }

        [Fact]
        public void J32_a_mine_counts_down_when_entered_and_explodes()
        {
            StartWave0();
            MineSpawner.Instance.StartWave(2);
            RunUntil(() => Host.Screen.Active<Mine>().Count() == 2, 8, "two mines");
            var mines = Host.Screen.Active<Mine>().ToList();
            var player = PhysicsPlayer.Instance;
            Assert.All(mines, m => Assert.True(Vector3.Distance(m.transform.position, player.transform.position) > 20));
            Assert.True(Vector3.Distance(mines[0].transform.position, mines[1].transform.position) >= 10);
            var mine = mines[0];
            // A 4 degree turn about an axis perpendicular to the mine's position keeps the point
            // at the same radius and moves it along the surface by R·4π/180. The trailing comment
            // puts that at about 6 units.
            Teleport(Quaternion.AngleAxis(4, Vector3.Cross(mine.transform.position, Vector3.up)) * mine.transform.position); // ~6 units off, in the outer ring
            Run(1);
            Assert.True(mine.gameObject.activeSelf);
            Assert.True(Find<ParticleSystem>("WarningSignal").isPlaying);
            Assert.Equal(player.MaxHealth, player.Health);
            RunUntil(() => (float)Build.Get(mine, "_timeRemaining") < 0.1f, 1.5f, "the countdown's end");
            // Lifting the player 4 units above the surface before the blast lets the test check
            // that the blast throws the player into the air.
            player.GetComponent<Rigidbody>().position = player.transform.position.normalized * (R + 4); // off the ground: the whole blast throws
            Run(0.2f);
            Assert.False(mine.gameObject.activeSelf);
            Assert.Equal(player.MaxHealth - 30, player.Health); // wave 0's damage multiplier is 1
            Assert.Equal(1, Count("FXExplosionMine"));
            Assert.True(player.InAir, "thrown by the blast");
            RunUntil(() => !player.InAir, 5, "the landing after the blast");
            // The other mine is expected inactive at once, without a step.
            MineSpawner.Instance.StopActive(); // the wave ends: the other mine beams out
            Assert.False(mines[1].gameObject.activeSelf);
            MineSpawner.Instance.StartWave(2);
            // Stopping right after StartWave is checked with 8 s of running, the time two mines
            // took to appear at 777, so a stop that raced the first spawn would show up.
            MineSpawner.Instance.StopActive(); // before the second mine: none comes
            Run(8);
            Assert.Empty(Host.Screen.Active<Mine>());
        }

        [Fact]
        public void J33_a_crater_colours_the_planet_blocks_the_grid_and_lowers_stability()
        {
            LoadGenerated(2);
            var planet = Find<MeshFilter>("Planet").mesh;
            // Vertices whose colour has r 0 and g 255 count as crater-coloured, so the difference
            // from before counts the vertices this crater turned.
            int Green() => planet.colors32.Count(c => c.r == 0 && c.g == 255);
            int before = Green(), destroyed = CraterManager.Instance.DestroyedVerts;
            // (0, 0, R) lies on the surface along z.
            var at = new Vector3(0, 0, R); // a quarter round from the player
            CraterManager.Instance.PrepareCrater(at);
            CraterManager.Instance.SpawnCrater(at);
            Run(1);
            Assert.True(Green() - before > 20);
            Assert.Equal(Green() - before, CraterManager.Instance.DestroyedVerts - destroyed);
            // Mesh vertices are scaled by R before measuring, so they are taken to lie on a unit
            // sphere; every one within 25 units of the centre must be coloured.
            Assert.All(Enumerable.Range(0, planet.vertexCount).Where(i => Vector3.Distance(planet.vertices[i] * R, at) < 25),
                i => Assert.Equal(255, planet.colors32[i].g));
            var trigger = Host.Screen.Objects().Single(g => g.name == "CraterTrigger" && g.transform.position == at).GetComponent<SphereCollider>();
            Assert.True(trigger.isTrigger);
            Assert.Equal(LayerMask.NameToLayer("Craters"), trigger.gameObject.layer);
            Assert.Contains(CraterManager.Instance.ActiveCraterEnemyCollider, c => c.transform.position == at && !c.isTrigger);
            // (0, 20, R) lies 20 units along the surface's tangent from the centre and still
            // counts as inside the crater.
            Assert.True(CraterManager.Instance.IsPositionInCrater(at + Vector3.up * 20));
            WaitForWorker(() => PathFindingManager.Instance.NodeGrid.Where(n => Vector3.Distance(n.Position, at) < 30).All(n => (n.CollisionMask & LayerMask.GetMask("Craters")) != 0), "the crater's grid blocker");
            float stability = Waves.PlanetStabilityLeft;
            // Stability is 100 − 200·destroyed/vertexCount; for example, a quarter of the vertices
            // gives 50 and half gives 0.
            Assert.Equal(100 - 200f * CraterManager.Instance.DestroyedVerts / planet.vertexCount, stability, 3);
            var text = Any<ShowPlanetStabilityLeft>("PlanetStabilityLeft");
            text.UpdateText();
            // CeilToInt rounds up, so a stability of 97.2 shows as "98%".
            Assert.Equal(Mathf.CeilToInt(stability) + "%", text.GetComponent<Text>().text);
        }

        [Fact]
        public void J34_acid_burns_plants_rustle_a_static_damage_trap_hits_and_pushes_and_a_melee_kill_leaves_blood_footsteps()
        {
            StartWave0();
            var player = PhysicsPlayer.Instance;
            Acid.Spawn(10, 3, 3, player.transform.position); // as a spitter's glob lands
            Run(1);
            // The wide range allows for the first or last frame of the second being counted or
            // not.
            Assert.InRange(player.Health, player.MaxHealth - 11, player.MaxHealth - 8); // 10 per second
            Assert.True(Find<ParticleSystem>("AcidBurn").isPlaying);
            Run(3);
            float health = player.Health;
            Run(1);
            // No damage in the fifth second shows that the acid is gone within about four seconds.
            Assert.Equal(health, player.Health); // the acid dried up

            // A damage trap as a prefab would hold it (no host scene places DamageStatic).
            var trap = new GameObject("Trap");
            // One unit up and one unit forward, with radius 1, puts the player inside the trigger
            // at once.
            trap.transform.position = player.transform.position + player.transform.up + player.transform.forward;
            var sphere = trap.AddComponent<SphereCollider>();
            sphere.isTrigger = true;
            sphere.radius = 1;
            trap.AddComponent<DamageStatic>();
            Step();
            Step();
            Assert.Equal(health - 1, player.Health);
            // The push goes against the player's forward, away from the trap, at more than 10
            // units per second.
            Assert.True(Vector3.Dot(player.GetComponent<Rigidbody>().velocity, -player.transform.forward) > 10);

            // A melee enemy killed on the ground leaves its blood decal; walking into it turns the footsteps red.
            Kill(Spawn(GSEnemies.rowIds.Melee, 8));
            Cmd("steer", "FXEnemyMeleeDeathDecal(Clone)");
            // ReferenceEquals checks that the footstep manager's _colored field holds this exact
            // particle system, which is the red one.
            Play(() => ReferenceEquals(Build.Get(PlayerFootstepManager.Instance, "_colored"), Any<ParticleSystem>("BloodFootsteps")), 5, "the blood footsteps");

            var plant = Find("Level").GetComponentsInChildren<PlantMarker>().First();
            Teleport(plant.transform.position);
            Run(0.5f);
            Assert.True(Find<ParticleSystem>("PlantParticles").isPlaying);
        }

        [Fact]
        public void J35_the_first_wave_event_blows_the_special_structure_into_a_crater()
        {
            Load("MASTERscene");
            RunUntil(() => Waves.CurrentWaveStatus == WaveManager.WaveStatus.WaveEndSpecialRotatePlanet, 10, "the wave 0 event");
            var events = (System.Collections.Generic.List<WaveManager.SpecialDestructionSettings>)Build.Get(Waves, "_specialDestructibleEvents");
            var at = events[0].SpawnedObjectPositionHolder.position;
            // Single finds the one destructible whose crater position is the first event's spawn
            // point, and it fails if there are none or two.
            var special = Find("Level").GetComponentsInChildren<SpecialDestructible>().Single(d => d.CraterPosition == at);
            // Input stays blocked through the special event until 886.
            Assert.True(PhysicsPlayer.Instance.BlockInput);
            Cmd("look", "GazeLeft");
            RunUntil(() => Waves.CurrentWaveStatus == WaveManager.WaveStatus.WaveEndSpecialAnimation, 10, "the event animation");
            Assert.NotNull(Find("SpecialEvent0"));
            // !special uses Unity's object test, which turns false once the object is destroyed.
            RunUntil(() => !special, 2, "the explosion");
            Run(1);
            Assert.Contains(at, CraterManager.Instance.CraterPositions);
            Assert.NotNull(Find("FirstBomb"));
            RunUntil(() => Find("SpecialEvent0") == null, 2, "the end of the animation");
            Assert.False(PhysicsPlayer.Instance.BlockInput);
            Assert.True(CommanderShip.Mapping[0].activeSelf);
        }

        /// <summary>
        /// The defuse bonus (time left x 2) comes when the wave's last bomb is defused: not when the launched
        /// bombs are all defused while one is still to come.
        /// </summary>
        [Fact]
        public void Defuse_bonus_is_time_left_times_two_once_every_bomb_of_the_wave_is_defused()
        {
            StartWave0();
            WaitForBombsLanded(1, 30);
            // Only the first bomb has landed, so defusing every active bomb still leaves the
            // wave's second bomb to come.
            DefuseActiveBombs();
            Run(1);
            Assert.Equal(WaveManager.WaveStatus.Active, Waves.CurrentWaveStatus); // the second bomb is still to come
            Assert.Equal(0, Waves.DefuseBonusTime);
            WaitForBombsLanded(2, 30);
            float score = Waves.TotalScoreTime, left = Waves.WaveTimeLeft;
            DefuseActiveBombs();
            Assert.Equal(WaveManager.WaveStatus.WaitingOnEnemies, Waves.CurrentWaveStatus);
            // Two bombs have now been defused. With, say, 40 s left, the bonus is 80 and the score
            // rises by 80, checked to 3 decimals.
            Assert.Equal(left * 2, Waves.DefuseBonusTime, 3);
            Assert.Equal(score + left * 2, Waves.TotalScoreTime, 3);
        }

        /// <summary>
        /// Stability maps the destroyed share 0..50 % onto 100..0; a crater that may not destroy the planet stops 3 vertices
        /// short of the limit; exploding bombs that reach it blow up the planet and end the game, with no enemy left too.
        /// </summary>
        [Fact]
        public void Planet_stability_and_the_game_over_threshold()
        {
            StartWave0();
            var craters = CraterManager.Instance;
            // The limit is half the vertices rounded up; for example, 1001 vertices give 501.
            int n = Find<MeshFilter>("Planet").mesh.vertexCount, limit = Mathf.CeilToInt(n * 0.5f);
            Assert.Equal(50, Waves.GameOverAfterDestroyedPercentage);
            craters.DestroyedVerts = n / 4;
            // n/4 destroyed gives 100 − 200·(n/4)/n = 50. The tolerance of 1 allows for integer
            // division of n.
            Assert.Equal(50, Waves.PlanetStabilityLeft, 1);

            craters.DestroyedVerts = limit - 5; // a mine's or an event's crater near the limit
            craters.SpawnCraterInstant(new Vector3(0, 0, -1));
            Run(1);
            // Starting 5 short, a crater that may not destroy the planet stops at exactly 3 short,
            // whatever its size.
            Assert.Equal(limit - 3, craters.DestroyedVerts);
            Assert.True(Waves.PlanetStabilityLeft > 0);

            WaitForBombsLanded(2, 30); // bombs' craters may destroy the planet
            EnemySpawn.Instance.SetActive(false); // no enemy left: the wave's end would go on to the end screen
            EnemySpawn.Instance.BeamOutKillAllEnemies();
            // Setting the elapsed time to the full wave length ends the wave on the next step, so
            // the landed bombs explode and push the destroyed share past the limit.
            Build.Set(Waves, "_waveTimeElapsed", Waves.WaveLengthTime);
            RunUntil(() => Waves.CurrentWaveStatus == WaveManager.WaveStatus.GameOver, 2, "the game over");
            Assert.True(craters.DestroyedPlanetArea >= 0.5f);
            Assert.Equal(1, Count("FXExplosionPlanet"));
            Assert.False(Any<Transform>("PlanetSurface").gameObject.activeSelf);
            Assert.False(Any<Transform>("Level").gameObject.activeSelf);
            RunUntil(() => HighscoreEnterName.Instance.IsVisible, 5, "the name entry");
            Run(1);
            Assert.Equal(WaveManager.WaveStatus.GameOver, Waves.CurrentWaveStatus);
            // The end screen must not show even after the name entry, so the game-over path takes
            // the place of the usual wave's end.
            Assert.False(WaveEndScreen.Instance.IsVisible);
        }
    }
}
