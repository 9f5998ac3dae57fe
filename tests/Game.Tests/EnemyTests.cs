/*
 * Play tests of enemy behaviour, one fact per behaviour. Each fact puts the game into a wave
 * through the PlayTest base, spawns enemies or waits for them, moves time on with Run, RunUntil or
 * Step, and then asserts on distances, states, health, score and wave status. The static helpers
 * read EnemySpawn.Instance.ActiveEnemies afresh on every call, so each query sees the current pool
 * rather than a snapshot. Several facts reach private members by their string names through
 * Build.Get, Build.Set or reflection, so renaming those members breaks these tests.
 */
using System.Collections.Generic;
using System.Linq;
using Google2u;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class EnemyTests : PlayTest
    {
        /// <summary>
        /// This is the live list, not a copy: Kill removes an enemy from it, as J18 asserts, so any
        /// loop that kills must iterate over a ToList copy, as J27 does.
        /// </summary>
        static List<EnemyBase> Enemies => EnemySpawn.Instance.ActiveEnemies;

        /// <summary>
        /// Dead entries are skipped so a boss killed earlier is not found again; the result is null
        /// until one of that type is alive, and the RunUntil waits poll for that.
        /// </summary>
        static EnemyBase Boss(GSEnemies.rowIds type) => Enemies.FirstOrDefault(e => e.EnemyType == type && !e.IsDead);

        /// <summary>
        /// First throws when no prefab has the type, which fails the test at once instead of
        /// spawning nothing.
        /// </summary>
        static EnemyBase Prefab(GSEnemies.rowIds type) => Host.Assets.EnemyPrefabs.First(e => e.EnemyType == type);

        /// <summary>
        /// This is the straight-line distance between the two positions, not a path length over the
        /// planet surface.
        /// </summary>
        static float Distance(Component a) => Vector3.Distance(a.transform.position, P.transform.position);

        /// <summary>The wave's enemy spawning as WaveManager starts it once the last bomb is launched.</summary>
        static void StartSpawning()
        {
            // The values come from the current wave's settings, so this must run after ToActive or
            // LoadWave has chosen the wave.
            EnemySpawn.Instance.SetSpawnValues(W.CurrentWaveSettings);
            EnemySpawn.Instance.SetActive(true);
        }

        [Fact]
        public void J17_the_director_spawns_groups_near_the_player_by_the_wave_weights_without_robots_away_from_bombs()
        {
            ToActive(3); // shooters weigh 2 in this wave; the bombs land beyond the first wave's no-bomb zone
            StartSpawning();
            // Each enemy is recorded with its distance in the frame it first appears, so the range
            // check below uses where it spawned, not where it later walked.
            var seen = new List<(EnemyBase, float)>();
            var last = new HashSet<EnemyBase>();
            RunUntil(() =>
            {
                P.FullHeal(); // the player only stands: a dead player gets no spawns
                // a killed enemy comes back from the pool as the same object
                seen.AddRange(Enemies.Where(e => !last.Contains(e)).Select(e => (e, Distance(e))));
                // The set is rebuilt every frame, so a pooled object that dies and then reappears
                // is counted as a new spawn.
                last = new HashSet<EnemyBase>(Enemies);
                // The cap is checked on every frame, not only once the three spawns are in.
                Assert.True(Enemies.Count <= W.CurrentWaveSettings.MaxEnemiesAlive, "more alive than the wave allows");
                return seen.Count >= 3;
            }, 20, "three spawns");
            // With a radius of 40 no bomb is near P, which ties the spawns above to ground away
            // from the bombs.
            Assert.False(BombSpawner.Instance.PlayerNearBomb(40));
            foreach (var (e, d) in seen)
            {
                // Each spawn must appear between 4 and 52 units from P: not on top of it and not
                // far across the planet.
                Assert.InRange(d, 4, 52);
                // Any type outside these three fails the test.
                Assert.Contains(e.EnemyType, new[] { GSEnemies.rowIds.Melee, GSEnemies.rowIds.MeleeSmall, GSEnemies.rowIds.Spitter });
            }
        }

        [Fact]
        public void J18_enemies_walk_up_attack_beam_out_when_too_far_and_die_into_the_pool()
        {
            ToActive(0);
            Disarm();
            var melee = Spawn(GSEnemies.rowIds.Melee, 25);
            Assert.Equal(EnemyBase.EnemyState.InitialStun, melee.State);
            var states = new HashSet<EnemyBase.EnemyState>();
            // States are collected over 4 s so that Attack and Stun are both checked, in whatever
            // order they occur.
            Run(4, () => states.Add(melee.State));
            // The extra 2 units give slack on top of the enemy's own stop distance.
            Assert.True(Distance(melee) < melee.StopDistanceMax + 2, "stayed at " + Distance(melee));
            Assert.Contains(EnemyBase.EnemyState.Attack, states);
            Assert.Contains(EnemyBase.EnemyState.Stun, states);
            EnemyBase killed = null;
            // The handler is subscribed before Kill so that the event raised by the kill is
            // captured.
            EnemySpawn.Instance.EnemyKilled += e => killed = e;
            Kill(melee, 50);
            // A partial hit of 50 must take off exactly 50, with no scaling on the way.
            Assert.Equal(melee.InitialHealth - 50, melee.Health);
            // One frame passes so the health bar can update before its fill is read.
            Step();
            var bar = (MeshBar)Build.Get(melee.GetComponentInChildren<EnemyHealthbar>(), "_bar");
            // The fill must equal the health fraction to 3 decimals: for example 50 of 100 gives
            // 0.5.
            Assert.Equal(melee.Health / melee.InitialHealth, bar.FillAmount, 3);
            Kill(melee);
            Assert.True(melee.IsDead && killed == melee);
            Assert.DoesNotContain(melee, Enemies);
            Assert.False(melee.gameObject.activeSelf);

            StartSpawning(); // this wave spawns no tanks of its own
            // Negating P's position gives the antipode of a planet centred at the origin, the
            // point farthest from P.
            var far = EnemySpawn.Instance.SpawnEnemyManually(-P.transform.position, Prefab(GSEnemies.rowIds.Tank));
            RunUntil(() => !far.gameObject.activeSelf, 0.5f, "the far tank beamed out");
            // The tank may come back as the same pooled object, so the search is by type and
            // distance, not by reference.
            RunUntil(() => Enemies.Any(e => e.EnemyType == GSEnemies.rowIds.Tank && e.gameObject.activeSelf && Distance(e) < 55), 3, "a tank near the player instead");

            // The direct-path check casts toward the target: a wall between them is in the way, one behind the enemy is not.
            var t = P.transform;
            var walker = Spawn(GSEnemies.rowIds.Melee, 20);
            var wall = Build.Go<BoxCollider>("Wall", null, "CollisionObjects");
            wall.size = Vector3.one * 6;
            // The private method is looked up by name; renaming it or changing its parameters
            // leaves inTheWay null or makes Invoke throw.
            var inTheWay = typeof(EnemyBase).GetMethod("ObstacleInTheWay", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            bool Blocked(float ahead)
            {
                // The wall is moved ahead along P's right and then scaled back onto the surface.
                // With the walker 20 units out, the asserts expect 10 to block and 30 not to.
                wall.transform.position = (t.position + t.right * ahead).normalized * World.PlanetRadius;
                // The arguments are boxed into an object array and the result is unboxed to bool.
                return (bool)inTheWay.Invoke(walker, new object[] { walker.transform.position, false, -1 });
            }
            Assert.True(Blocked(10));
            Assert.False(Blocked(30));
        }

        [Fact]
        public void J19_a_melee_enemy_hits_on_contact_then_waits_a_second()
        {
            ToActive(0);
            Disarm();
            // Spawning only 3 units away puts the enemy close enough to hit without walking first.
            Spawn(GSEnemies.rowIds.Melee, 3);
            RunUntil(() => P.Health < 100, 2, "the melee hit");
            // P's health is taken to start at 100, so the drop is exactly one hit.
            float hit = 100 - P.Health;
            // One hit is the first custom value of the Melee row times the global multiplier: for
            // example 10 times 1.5 gives 15.
            Assert.Equal(GSEnemies.Instance.GetRow(GSEnemies.rowIds.Melee).CustomValue[0] * W.GlobalDamageMultiplier, hit, 3);
            float first = Time.time;
            // A second hit is seen once health falls below 100 minus one hit, and it must come at
            // least a second after the first.
            RunUntil(() => P.Health < 100 - hit, 3, "the second hit");
            Assert.True(Time.time - first >= 1, "hit again after " + (Time.time - first) + " s");
        }

        [Fact]
        public void J20_a_shooter_shoots_the_player_moves_on_after_its_shots_and_flees_when_close()
        {
            ToActive(0);
            Disarm();
            var shooter = Spawn(GSEnemies.rowIds.Shooter, 30);
            RunUntil(() => P.Health < 100, 8, "a shooter bullet");
            // The total loss must be a whole number of bullets: for example 30 with 10-damage
            // bullets leaves remainder 0, checked to 3 decimals.
            Assert.Equal(0, (100 - P.Health) % GSWeapons.Instance.GetRow(GSWeapons.rowIds.EnemyShooter).Damage, 3);
            var firing = shooter.transform.position;
            // The shooter must get more than 10 units from where it stood when the first bullet
            // landed.
            RunUntil(() => Vector3.Distance(shooter.transform.position, firing) > 10, 15, "moving on after its shots");
            var close = Spawn(GSEnemies.rowIds.Shooter, 6);
            // At 6 units the shooter starts close, and it must move out beyond its own
            // EscapeDistance.
            RunUntil(() => Distance(close) > ((EnemyShooter)close).EscapeDistance, 10, "fleeing the player");
        }

        [Fact]
        public void J21_a_tank_fires_bursts_then_pauses()
        {
            ToActive(0);
            Disarm();
            var tank = Spawn(GSEnemies.rowIds.Tank, 30);
            Step();
            var gun = tank.GetComponentInChildren<RALVONO.Weapons.WeaponBase>();
            var burst = gun.CustomValue; // shots, then the pause
            int shots = 0;
            bool reloading = false;
            float burstEnd = -1;
            Run(12, () =>
            {
                // Each rising edge of IsReloading counts as one shot, and the time is marked when
                // the count reaches burst[0]: with burst {3, 2}, the third rising edge ends the
                // burst.
                if (gun.IsReloading && !reloading && ++shots == (int)burst[0]) burstEnd = Time.time;
                reloading = gun.IsReloading;
                // For burst[1] minus 0.2 s after the burst, the gun must keep reloading; the check
                // ends 0.2 s early.
                if (burstEnd > 0 && Time.time - burstEnd < burst[1] - 0.2f) Assert.True(reloading, "fired again " + (Time.time - burstEnd) + " s after the burst");
            });
            // This fails if fewer than burst[0] reloads started within 12 s.
            Assert.True(burstEnd > 0, "only " + shots + " shots");
            Assert.True(P.Health < 100);
        }

        [Fact]
        public void J22_a_spitter_lobs_acid_and_leaves_a_large_pool_when_killed()
        {
            ToActive(0);
            Disarm();
            var spitter = Spawn(GSEnemies.rowIds.Spitter, 30);
            // Any active Acid object counts as a glob having landed.
            RunUntil(() => Host.Screen.Active<Acid>().Any(), 10, "an acid pool where a glob landed");
            // The position is taken before Kill, because the pool is expected where the spitter
            // died.
            var at = spitter.transform.position;
            Kill(spitter);
            var row = GSWeapons.Instance.GetRow(GSWeapons.rowIds.Spitter);
            // The pool must be within 1 unit of that spot, with an X scale exactly twice the
            // Spitter weapon's first custom value: for example 1.5 gives 3.
            Assert.Contains(Host.Screen.Active<Acid>(), a => Vector3.Distance(a.transform.position, at) < 1 && a.transform.localScale.x == row.CustomValue[0] * 2);
        }

        [Fact]
        public void J23_a_jetpack_enemy_keeps_pathfinding_facing_the_player_and_shoots()
        {
            ToActive(0);
            Disarm();
            var jet = Spawn(GSEnemies.rowIds.Jetpack, 30);
            var body = jet.GetComponent<Rigidbody>();
            var states = new HashSet<EnemyBase.EnemyState>();
            int moving = 0;
            Run(8, () =>
            {
                states.Add(jet.State);
                // Only frames in Pathfinding with a speed of at least 2 are checked, so a slow or
                // hovering jet is ignored.
                if (jet.State != EnemyBase.EnemyState.Pathfinding || body.velocity.magnitude < 2) return;
                moving++;
                // The direction to P is projected onto the tangent plane at the jet, whose
                // position vector is the surface normal, so any height difference does not skew
                // the angle.
                var to = Vector3.ProjectOnPlane(P.transform.position - jet.transform.position, jet.transform.position);
                Assert.True(Vector3.Angle(jet.transform.forward, to) < 25, "faces away from the player while moving");
            });
            // At least 11 frames must have been checked.
            Assert.True(moving > 10, "it hardly moved");
            Assert.DoesNotContain(EnemyBase.EnemyState.DirectPath, states);
            Assert.True(P.Health < 100, "it did not shoot the player");
        }

        [Fact]
        public void J24_the_jetpack_twins_come_one_after_the_other_and_end_the_wave()
        {
            LoadWave(4);
            RunUntil(() => Boss(GSEnemies.rowIds.JetpackBoss) != null, 8, "the first twin");
            var first = Boss(GSEnemies.rowIds.JetpackBoss);
            Run(1);
            // After a second only the first twin is alive.
            Assert.Single(Enemies);
            // Dealing half its health plus one leaves it below half: for example 400 takes 201 and
            // keeps 199.
            Kill(first, first.InitialHealth / 2 + 1);
            RunUntil(() => Enemies.Count(e => e.EnemyType == GSEnemies.rowIds.JetpackBoss) == 2, 3, "the second twin at half health");
            // Single throws unless exactly one other enemy is in the list.
            var second = Enemies.Single(e => e != first);
            UntilActive();
            Kill(first);
            Kill(second);
            Assert.True(first.IsDead && second.IsDead);
            Run(3);
            Assert.Equal(WaveManager.WaveStatus.Active, Status); // the death animation runs 3.125 s
            RunUntil(() => Status != WaveManager.WaveStatus.Active, 1, "the wave's end");
            // The score for the whole wave must equal BossPoints.
            Assert.Equal(W.CurrentWaveSettings.BossPoints, W.TotalScoreTime);
        }

        [Fact]
        public void J25_the_worm_comes_from_the_far_side_can_be_hurt_only_above_ground_and_ends_the_wave()
        {
            LoadWave(2);
            RunUntil(() => Boss(GSEnemies.rowIds.Worm) != null, 15, "the worm");
            var worm = Boss(GSEnemies.rowIds.Worm);
            // An angle above 170 degrees between the two position vectors puts the worm near the
            // opposite side of the planet.
            Assert.True(Vector3.Angle(worm.transform.position, P.transform.position) > 170, "not at the antipode");
            Kill(worm, 100);
            // The hit dealt before the worm surfaces leaves its health unchanged.
            Assert.Equal(worm.InitialHealth, worm.Health);
            // The wait is up to 80 s, for the trip from the far side.
            RunUntil(() => worm.IsAttackable && Distance(worm) < worm.StopDistanceMax, 80, "the worm surfacing where it stopped by the still player");
            // The wave's small melee enemies hit the player too (5 each): count the worm's bites by their size.
            float bite = GSEnemies.Instance.GetRow(GSEnemies.rowIds.Worm).CustomValue[0] * W.GlobalDamageMultiplier, health = P.Health;
            int bites = 0;
            Run(1, () =>
            {
                // A frame counts as a bite only when health fell by one bite, within 0.01; hits of
                // any other size are ignored.
                if (Mathf.Abs(health - P.Health - bite) < 0.01f) bites++;
                health = P.Health;
            });
            Assert.Equal(1, bites); // once per attack
            Kill(worm);
            // Either status counts as the end of the wave.
            RunUntil(() => Status == WaveManager.WaveStatus.WaitingOnEnemies || Status == WaveManager.WaveStatus.AfterWaveDelay, 7, "the wave's end");
            Assert.Equal(W.CurrentWaveSettings.BossPoints, W.TotalScoreTime);
        }

        [Fact]
        public void J26_the_walking_bomb_changes_phase_by_health_attacks_and_counts_as_defused_when_killed()
        {
            LoadWave(6);
            RunUntil(() => Boss(GSEnemies.rowIds.WalkingBomb) != null, 3, "the walking bomb");
            var boss = Boss(GSEnemies.rowIds.WalkingBomb);
            Assert.True(Vector3.Angle(boss.transform.position, P.transform.position) > 170, "not opposite the player");
            UntilActive();
            var t = P.transform;
            boss.transform.position = (t.position + t.forward * 12).normalized * World.PlanetRadius; // on open ground by the start
            // P is set at the given distance from the boss, along its current direction away from
            // it, then rescaled to P's own radius so that its height above the centre stays the
            // same.
            void Away(float distance) => t.position = (boss.transform.position + (t.position - boss.transform.position).normalized * distance).normalized * t.position.magnitude;
            var gun = (Behaviour)Build.Get(boss, "_shooting");
            gun.enabled = false; // only the lasers hurt
            Build.Set(boss, "_timeUntilShield", 100f).Set("_shieldAfterSeconds", 100f); // no shield stun (20 to 30 s after each phase change) hiding the lasers
            EnemySpawn.Instance.SetActive(false); // no other enemy blocks the beams or hurts the player
            EnemySpawn.Instance.BeamOutKillAllEnemies(boss);
            Disarm();
            Away(10);
            Run(1);
            Assert.Equal(100, P.Health); // phase 0 has no lasers
            var row = GSBossBomb.Instance.GetRow(GSBossBomb.rowIds.Values);
            // This leaves health 50 below the phase 1 threshold: for example 1000 initial with a
            // threshold of 700 takes 350 and keeps 650.
            Kill(boss, boss.InitialHealth - row.UseAttackWhenHealthLower[1] + 50); // into phase 1: the lasers, then the gun
            float health = boss.Health;
            Kill(boss, 100);
            Assert.Equal(health, boss.Health); // stunned while changing phase
            // The wait is the first phase-change stun time plus one second.
            RunUntil(() => boss.IsAttackable, row.PhaseChangeStunTimes[0] + 1, "the end of the phase change");
            var lasers = (WalkingBombLasersRotating)Build.Get(boss, "_lasers");
            var fast = (GameObject)Build.Get(lasers, "_fastDamageTriggerObject");
            // The fast lasers show as the trigger object turning active, within the attack
            // interval plus 2 s.
            RunUntil(() => fast.activeSelf, row.AttackInterval + 2, "the fast lasers");
            Away(8);
            Run(0.5f);
            // Standing 8 units away for half a second must cost P more than 10 health.
            Assert.True(P.Health < 100 - 10, "the fast lasers' trigger");
            // P is pushed back to 30 units on every frame while waiting.
            RunUntil(() => { Away(30); return !lasers.Active; }, 8, "the lasers slowing down"); // kept out of the chasing boss's reach
            P.FullHeal();
            RunUntil(() => { Away(10); return P.Health < 100; }, 4.5f, "a laser beam sweeping over the player"); // a turn at 90 degrees a second
            gun.enabled = true;
            P.FullHeal();
            Away(30);
            RunUntil(() => P.Health < 100, 10, "the boss's gun");
            RunUntil(() => { Away(30); return fast.activeSelf; }, 15, "the fast lasers again"); // after the gun's burst and the interval
            // The same pattern for phase 2: health ends 50 below its threshold.
            Kill(boss, boss.Health - row.UseAttackWhenHealthLower[2] + 50); // into phase 2 during the fast spin
            Step();
            // The fast trigger must switch off in the very frame after the phase change.
            Assert.False(fast.activeSelf);
            RunUntil(() => boss.IsAttackable, row.PhaseChangeStunTimes[1] + 1, "the end of the phase change");
            // The crater count is taken before the kill so that a new crater shows as the count
            // rising.
            int craters = CraterManager.Instance.CraterPositions.Count;
            Kill(boss);
            RunUntil(() => Status != WaveManager.WaveStatus.Active, row.PhaseChangeStunTimes[2] + 1, "the wave's end");
            Assert.Equal(W.CurrentWaveSettings.BossPoints, W.TotalScoreTime);
            RunUntil(() => CraterManager.Instance.CraterPositions.Count > craters, 2, "its crater");
        }

        [Fact]
        public void J27_a_new_enemy_type_is_introduced_alone_once_across_runs()
        {
            ToActive(3);
            var type = GSEnemyIntroduction.Instance.Rows[3].EnemyType; // Spitter, in groups of 1 then 2
            Assert.Equal("1,2", GSEnemyIntroduction.Instance.Rows[3].GetStringData("SpawnCount"));
            // The same cell, read by column name and by index 1, must agree.
            Assert.Equal("1,2", GSEnemyIntroduction.Instance.Rows[3][1]);
            RunUntil(() => Enemies.Count > 0, 40, "the introduction");
            // The wave number is saved to PlayerPrefs once the introduction starts.
            Assert.Equal(3, PlayerPrefs.GetInt("EnemyIntroductionWave"));
            Run(1);
            // Normal spawning stays off while the introduction runs.
            Assert.False(EnemySpawn.Instance.Active);
            Assert.True(Enemies.Count == 1 && Enemies[0].Name == type);
            Kill(Enemies[0]);
            RunUntil(() => Enemies.Count == 2, 3, "the second group");
            Assert.All(Enemies, e => Assert.Equal(type, e.Name));
            // A copy is taken first, because each Kill removes an enemy from the live list.
            foreach (var e in Enemies.ToList()) Kill(e);
            RunUntil(() => EnemySpawn.Instance.Active, 2, "normal spawning after the introduction");

            ToActive(3);
            // With the pref already at 3, wave 3 goes straight to normal spawning, so the
            // introduction happens only once.
            PlayerPrefs.SetInt("EnemyIntroductionWave", 3); // as the last run left it
            RunUntil(() => EnemySpawn.Instance.Active, 40, "normal spawning");
        }
    }
}
