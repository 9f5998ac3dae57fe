/*
 * Drives the running game the way a player would and checks what happens. PlayTest loads the game
 * scene at a chosen wave and plays it until that wave is active. It gives each test the player,
 * the wave manager and its status, enemy spawning, deadly hits and a one-frame click. PlayerTests
 * use these helpers to check touchpad walking, the jetpack's toggle, fuel and crater rules, the
 * automatic weapon and its range ring, weapon pickups, each listed weapon, health and the drone
 * shield, the drone's beams and shots, and when damage counts. Each test loads its scene first,
 * steers through input commands or direct calls, then advances time by frames or seconds before
 * asserting.
 */
using System.Linq;
using Google2u;
using Host;
using RALVONO.Pickup;
using RALVONO.Weapons;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// What the player, pickup and enemy tests share: the game scene with a chosen wave next, the wave
    /// started as the game starts it (the intro hands over to WaveManager.StartNextWave; the look hints
    /// are answered with the input's "look"), the controller through the input's commands, and enemies
    /// placed by EnemySpawn.SpawnEnemyManually.
    /// </summary>
    public abstract class PlayTest : GameTest
    {
        /// <summary>
        /// These are read through the singleton on each use rather than cached, so a test that
        /// loads a new scene reaches whatever Instance points to at that moment.
        /// </summary>
        protected static PhysicsPlayer P => PhysicsPlayer.Instance;
        protected static WaveManager W => WaveManager.Instance;
        protected static WaveManager.WaveStatus Status => W.CurrentWaveStatus;

        /// <summary>
        /// MASTERscene until its level is generated, with the wave the intro starts set. The intro leaves the
        /// input open for 2 s.
        /// </summary>
        protected static void LoadWave(int wave = 0) => LoadGenerated(1, wave);

        /// <summary>LoadWave, then on until the wave is active.</summary>
        protected void ToActive(int wave)
        {
            // The load must come first, because UntilActive reads the wave status of the scene
            // that was just loaded.
            LoadWave(wave);
            UntilActive();
        }

        /// <summary>Runs until the wave is active, looking where the hints point.</summary>
        protected void UntilActive() => Play(() => Status == WaveManager.WaveStatus.Active, 40, "wave " + W.CurrentWave + " active");

        /// <summary>An enemy of that type spawned ahead of the player (its local x) and to the side (local z), on the surface.</summary>
        protected static EnemyBase Spawn(GSEnemies.rowIds type, float ahead, float side = 0)
        {
            var t = P.transform;
            // The offset uses the player's right for "ahead" because pad-up walks along local +x.
            // The prefab is the first one in Assets.EnemyPrefabs whose type matches, and First
            // throws if no prefab matches.
            var enemy = EnemySpawn.Instance.SpawnEnemyManually(t.position + t.right * ahead + t.forward * side, Assets.EnemyPrefabs.First(e => e.EnemyType == type));
            // A fresh spawn must start at full health, so that any later drop below InitialHealth
            // can be read as a hit.
            Assert.Equal(enemy.InitialHealth, enemy.Health);
            return enemy;
        }

        /// <summary>A hit of the player's weapons (by default a deadly one).</summary>
        protected static void Kill(EnemyBase enemy, float damage = 1e6f) => enemy.Damage(damage, enemy.transform.position, DamageType.Weapon);

        /// <summary>
        /// Sends one click and then advances a frame, so the toggle it causes is already visible to
        /// the next assertion.
        /// </summary>
        protected void Click()
        {
            Cmd("click");
            Step();
        }
    }

    public class PlayerTests : PlayTest
    {
        [Fact]
        public void J09_touchpad_moves_the_player_over_the_planet_facing_the_walk_direction()
        {
            LoadWave();
            // The start position and the local +x axis are taken before any input, and the walk is
            // later compared against this fixed axis.
            var start = P.transform.position;
            var right = P.transform.right;
            // Without touch, the player must stay within 0.1 units over 0.3 s.
            Run(0.3f);
            Assert.True((P.transform.position - start).magnitude < 0.1f, "the player moved without touch");
            Cmd("touch", "0.5", "0.15"); // pad up: the player's local +x
            Run(1);
            var moved = P.transform.position - start;
            Assert.True(moved.magnitude > 6, "moved only " + moved.magnitude);
            Assert.True(Vector3.Angle(moved, right) < 15, "moved off the pad direction");
            // The planet's centre sits at the world origin in these checks. The distance from it
            // must stay between one unit under and three units over the radius, so the player
            // follows the curved surface instead of leaving it in a straight line.
            Assert.InRange(P.transform.position.magnitude, World.PlanetRadius - 1, World.PlanetRadius + 3);
            // The model (Player, not PhysicsPlayer) is compared against the walk flattened onto
            // the tangent plane at the player's position, so the vertical part of the curved path
            // does not count.
            var facing = Vector3.Angle(Player.Instance.transform.forward, Vector3.ProjectOnPlane(moved, P.transform.position));
            Assert.True(facing < 30, "the model faces " + facing + " degrees off the walk direction");
        }

        [Fact]
        public void J10_click_toggles_the_jetpack_which_burns_fuel_once_moved_and_flies_faster()
        {
            LoadWave();
            var start = P.transform.position;
            Cmd("touch", "0.5", "0.15");
            // The pad is still held up, so the jetpack turns on while the player is moving and
            // fuel starts to burn straight away.
            Click();
            Assert.True(P.JetpackActive);
            Run(1);
            // After one second of moving flight, at least half a second of fuel must be gone.
            Assert.True(P.JetpackTimeRemaining < P.MaxJetpackTime - 0.5f, "fuel " + P.JetpackTimeRemaining);
            // Covering 13 units in one second, against the 6 required for walking in J09, shows
            // the faster flight.
            Assert.True((P.transform.position - start).magnitude > 13, "jetpack speed");
            // The model's local height above its physics parent shows the hover.
            Assert.True(Player.Instance.transform.localPosition.y > 0.5f, "the model hovers");
            Click();
            Assert.False(P.JetpackActive);
        }

        [Fact]
        public void J11_the_weapon_fires_by_itself_at_the_nearest_enemy_in_range_shown_by_the_ring()
        {
            LoadWave();
            // Both tanks lie on the player's right axis, one in front and one behind, and only the
            // near one may be hit.
            var enemy = Spawn(GSEnemies.rowIds.Tank, 20);
            var far = Spawn(GSEnemies.rowIds.Tank, -80); // 60 away, beyond the range of 45
            // The default gun needs no input: within 1.8 s it must have fired at the near tank on
            // its own.
            RunUntil(() => enemy.Health < enemy.InitialHealth, 1.8f, "the default gun hitting the enemy");
            Assert.Equal(far.InitialHealth, far.Health);
            // The ring lies where the weapon's range meets the planet: its half-width is the chord's.
            float r = World.PlanetRadius, range = P.ActiveWeapon.Range, a = (2 * r * r - range * range) / (2 * r);
            // Single throws unless exactly one object on screen carries each ring name.
            var ring = Host.Screen.Objects().Single(g => g.name == "RangeDefault");
            Assert.True(ring.activeSelf);
            // Subtracting the two sphere equations puts the ring's plane a = (2r² − range²)/(2r)
            // from the centre, so its half-width is √(r² − a²). For example, with r = 50 and range
            // 45, a = 29.75 and √(2500 − 885.06) ≈ 40.19. The scale is compared to one decimal
            // place.
            Assert.Equal(Mathf.Sqrt(r * r - a * a), ring.transform.localScale.x, 1);
            // Only the active weapon's ring is shown, so the shotgun's ring stays inactive while
            // the default gun is equipped.
            Assert.False(Host.Screen.Objects().Single(g => g.name == "RangeShotgun").activeSelf);
        }

        [Fact]
        public void J12_a_weapon_pickup_equips_its_weapon_until_the_ammo_runs_out()
        {
            ToActive(0);
            PickupManager.Instance.SpawnWeapon(GSWeapons.rowIds.Shotgun, P.transform); // thrown up, falls back on the player
            // The pickup is collected by contact, and the switch of weapon type within 5 s is the
            // sign that it happened.
            RunUntil(() => P.ActiveWeapon.WeaponType == GSWeapons.rowIds.Shotgun, 5, "the shotgun equipped");
            Assert.True(AmmoBar.Instance.gameObject.activeSelf);
            Assert.True(Find("RangeShotgun") != null && Find("RangeDefault") == null);
            // With one unit of ammo left, firing at the tank below must both hurt it and drop the
            // shotgun back to the default gun within 3 s.
            P.ActiveWeapon.CurrentAvailableTime = 1; // the last shell
            var enemy = Spawn(GSEnemies.rowIds.Tank, 15);
            RunUntil(() => P.ActiveWeapon.WeaponType == GSWeapons.rowIds.Default, 3, "back to the default gun");
            Assert.True(enemy.Health < enemy.InitialHealth);
            // Once the default gun is back, the ammo bar hides and the default ring returns.
            Assert.False(AmmoBar.Instance.gameObject.activeSelf);
            Assert.True(Find("RangeDefault") != null);
        }

        /// <summary>Each weapon hurts enemies; the special ones spend ammo; the cone, the chain and the rockets reach a second enemy beside the first.</summary>
        [Theory]
        [InlineData(GSWeapons.rowIds.Default)]
        [InlineData(GSWeapons.rowIds.Gatling)]
        [InlineData(GSWeapons.rowIds.Shotgun)]
        [InlineData(GSWeapons.rowIds.Electro)]
        [InlineData(GSWeapons.rowIds.RocketLauncher)]
        public void J13_each_player_weapon_damages_enemies(GSWeapons.rowIds weapon)
        {
            ToActive(0);
            P.EquipWeapon(weapon);
            // Both tanks stand 15 units along the right axis, the second 8 units to the side of
            // the first, which is close enough for the cone, the chain and the rockets to reach
            // both.
            var first = Spawn(GSEnemies.rowIds.Tank, 15);
            var second = Spawn(GSEnemies.rowIds.Tank, 15, 8);
            // Sums the health lost by both tanks, so the first hit counts whichever tank it lands
            // on.
            float Lost() => first.InitialHealth - first.Health + second.InitialHealth - second.Health;
            RunUntil(() => Lost() > 0, 3, weapon + " hitting");
            // A default hit must cost exactly one bullet's damage from the weapon table (to 3
            // decimals), which proves a single shot. Every other weapon must instead have spent
            // ammo, with CurrentAvailableTime falling below its full AvailableTime.
            if (weapon == GSWeapons.rowIds.Default)
                Assert.Equal(GSWeapons.Instance.GetRow(weapon).Damage, Lost(), 3); // one bullet
            else Assert.True(P.ActiveWeapon.CurrentAvailableTime < P.ActiveWeapon.AvailableTime, "no ammo spent");
            // Area and chain weapons get 2 more seconds to hurt both tanks, while the
            // single-target guns skip this check.
            if (weapon == GSWeapons.rowIds.Electro || weapon == GSWeapons.rowIds.Shotgun || weapon == GSWeapons.rowIds.RocketLauncher)
                RunUntil(() => first.Health < first.InitialHealth && second.Health < second.InitialHealth, 2, weapon + " hitting both");
            if (weapon == GSWeapons.rowIds.Electro)
            {
                // Out of the chain's reach, the second enemy's beam ends, and so does its damage.
                var at = (P.transform.position + P.transform.right * 15 + P.transform.forward * 45).normalized * World.PlanetRadius;
                // The new point lies 45 units along forward from the first tank's spot and is
                // pulled onto the surface by normalizing and scaling to the radius. Both the
                // rigidbody and the transform are set, so the two agree at once.
                second.GetComponent<Rigidbody>().position = second.transform.position = at;
                // 0.2 s lets the chain drop the far tank before its health is sampled; a full
                // second later, that health must not have changed.
                Run(0.2f);
                float health = second.Health;
                Run(1);
                Assert.Equal(health, second.Health);
            }
        }

        [Fact]
        public void J14_damage_lowers_health_the_drone_shield_takes_it_first_and_zero_kills()
        {
            ToActive(0);
            // The Died handler sets this flag, which is checked together with IsDead at the end.
            bool died = false;
            P.Died += () => died = true;
            P.Damage(30, Vector3.zero, DamageType.Default);
            Assert.Equal(70, P.Health);
            // The health bar updates on a frame, so one step runs before its private fill is read
            // through Build.Get: 70 of 100 gives 0.7.
            Step();
            Assert.Equal(0.7f, ((MeshBar)Build.Get(PlayerHealthDisplay.Instance, "_bar")).FillAmount, 2);
            P.AddHealth(10);
            Assert.Equal(80, P.Health);
            P.FullHeal();
            Assert.Equal(100, P.Health);
            // The shield perk is activated straight from its asset, skipping the perk menu.
            Resources.Load<DroneShield>("Perks/DroneShield").Activate(); // 30 shield points
            P.Damage(20, Vector3.zero, DamageType.Default);
            // Two 20-point hits total 40 against 30 shield points, yet health stays at 100: the
            // excess of the breaking hit does not reach the player.
            P.Damage(20, Vector3.zero, DamageType.Default); // breaks it
            Assert.Equal(100, P.Health);
            // The last 100 points take 100 health to zero, which must kill the player, fire Died,
            // set GameOver and hide the health display.
            P.Damage(100, Vector3.zero, DamageType.Default);
            Assert.True(P.IsDead && died);
            Assert.Equal(WaveManager.WaveStatus.GameOver, Status);
            Assert.False(PlayerHealthDisplay.Instance.gameObject.activeSelf);
        }

        [Fact]
        public void J15_the_drone_follows_beams_at_a_bomb_heals_and_shoots()
        {
            ToActive(0);
            var drone = PlayerDrone.Instance.transform;
            // Scaling the position by 1 + 4/|position| gives the point 4 units further out from
            // the planet's centre, directly over the player. The drone must be within 2 units of
            // that point.
            Assert.True(Vector3.Distance(drone.position, P.transform.position * (1 + 4 / P.transform.position.magnitude)) < 2, "the drone hovers over the player");
            Resources.Load<HealthRegen>("Perks/HealthRegen").Activate();
            // With regen active, a 10-point hit gives the drone something to heal, and after one
            // frame its FXHealthBeam particles must be playing.
            P.Damage(10, Vector3.zero, DamageType.Default);
            Step();
            var healing = drone.GetComponentsInChildren<ParticleSystem>().Single(p => p.name.StartsWith("FXHealthBeam"));
            Assert.True(healing.isPlaying);
            Resources.Load<DroneAttack>("Perks/DroneAttack").Activate();
            // A tank 15 units ahead gives the drone attack a target, and a DroneBullet clone must
            // appear within 2 s.
            Spawn(GSEnemies.rowIds.Tank, 15);
            RunUntil(() => Find("DroneBullet(Clone)") != null, 2, "a drone bullet");
            // Waits up to 30 s for the bombs to land, then moves the player 3 units beside the
            // first bomb so the defuse beam starts within a second.
            RunUntil(() => BombSpawner.Instance.AllBombsLanded && BombSpawner.Instance.ActiveBombs.Count > 0, 30, "a bomb landed");
            var bomb = BombSpawner.Instance.ActiveBombs[0].transform;
            P.transform.position = bomb.position + bomb.right * 3;
            RunUntil(() => Find("DefuseBeam") != null, 1, "the defuse beam");
        }
    
        [Fact]
        public void Damage_counts_only_while_the_wave_is_active_or_waiting_and_never_below_10_in_the_tutorial()
        {
            LoadWave(0);
            P.Damage(30, Vector3.zero, DamageType.Default);
            Assert.Equal(100, P.Health); // intro
            // Damage is ignored in two phases here: the intro and the first wave's planet rotation
            // both leave health at 100.
            RunUntil(() => Status == WaveManager.WaveStatus.WaveEndSpecialRotatePlanet, 5, "the first wave's event");
            P.Damage(30, Vector3.zero, DamageType.Default);
            Assert.Equal(100, P.Health);
            // Only once the wave is active does the same 30-point hit count, taking health from
            // 100 to 70.
            UntilActive();
            P.Damage(30, Vector3.zero, DamageType.Default);
            Assert.Equal(70, P.Health);
            // With input blocked the hit is ignored again, so BlockInput is reset before the wave
            // goes on.
            P.BlockInput = true;
            P.Damage(30, Vector3.zero, DamageType.Default);
            Assert.Equal(70, P.Health);
            P.BlockInput = false;
            // All bombs are awaited and defused, which moves the wave to WaitingOnEnemies; damage
            // still counts there, taking health from 70 to 40.
            WaitForBombsLanded(W.CurrentWaveSettings.Bombs, 40);
            DefuseActiveBombs();
            Assert.Equal(WaveManager.WaveStatus.WaitingOnEnemies, Status);
            P.Damage(30, Vector3.zero, DamageType.Default);
            Assert.Equal(40, P.Health);
            // In AfterWaveDelay the hit is ignored, so health stays at 40.
            RunUntil(() => Status == WaveManager.WaveStatus.AfterWaveDelay, 8, "the wave's end");
            P.Damage(30, Vector3.zero, DamageType.Default);
            Assert.Equal(40, P.Health);

            // The Tutorial scene has a health floor: 500 damage leaves exactly 10 and no death.
            Load("Tutorial");
            RunUntil(() => P.gameObject.activeSelf && !P.BlockInput, 10, "the tutorial's player");
            P.Damage(500, Vector3.zero, DamageType.Default);
            Assert.Equal(10, P.Health);
            Assert.False(P.IsDead);
        }

        [Fact]
        public void Jetpack_fuel_burns_only_after_moving_needs_half_a_second_to_start_and_refuels_after_a_delay()
        {
            ToActive(0);
            // Held at the centre, the jetpack is on but nothing moves, so after 1 s the tank is
            // still exactly full.
            Cmd("touch", "0.5", "0.5"); // the pad's centre: no movement
            Click();
            Run(1);
            Assert.True(P.JetpackActive);
            Assert.Equal(P.MaxJetpackTime, P.JetpackTimeRemaining);
            Cmd("touch", "0.5", "0.15");
            // Pad-up moves the player, and the jetpack must switch itself off within the tank's
            // time plus one second.
            RunUntil(() => !P.JetpackActive, P.MaxJetpackTime + 1, "the tank running dry");
            Assert.True(P.JetpackTankWasEmpty);
            Assert.Equal(0, P.JetpackTimeRemaining);
            // After the 1 s delay, the remaining 0.5 s at 0.5 fuel per second gives 0.25. The
            // range 0.15 to 0.35 allows for frame timing.
            Run(1.5f); // 1 s delay, then half a second of fuel per second
            Assert.InRange(P.JetpackTimeRemaining, 0.15f, 0.35f);
            Click();
            Assert.False(P.JetpackActive, "started with under half a second of fuel");
            // One more second adds about 0.5, reaching about 0.75, which is enough for the next
            // click to start the jetpack.
            Run(1);
            Click();
            Assert.True(P.JetpackActive);
        }

        [Fact]
        public void Jetpack_starts_over_a_crater_cannot_stop_there_and_an_empty_tank_falls_in_to_death()
        {
            ToActive(0);
            var t = P.transform;
            // The crater is centred 40 units along the player's right, the direction a pad-up
            // touch walks.
            CraterManager.Instance.SpawnCraterInstant(t.position + t.right * 40);
            RunUntil(() => CraterManager.Instance.CraterPositions.Count > 0, 3, "the crater");
            Cmd("touch", "0.5", "0.15");
            RunUntil(() => P.IsInCrater, 5, "walking into the crater");
            // The jetpack must have switched on by itself on reaching the crater.
            Assert.True(P.JetpackActive, "the jetpack did not start at the crater's edge");
            Run(0.5f);
            // After half a second the player stops and clicks, but with fuel left the jetpack
            // stays on over the crater.
            Cmd("touch", "0.5", "0.5");
            Click();
            Assert.True(P.JetpackActive, "switched off over the crater with fuel left");
            // Hovering runs the tank dry, and once it is empty the player falls in. The fall is
            // not death yet, but must lead to death and GameOver within 2.5 s.
            RunUntil(() => P.IsFallingInCrater, P.MaxJetpackTime + 1, "falling in once the tank is empty");
            Assert.False(P.IsDead);
            RunUntil(() => P.IsDead, 2.5f, "death after the fall");
            Assert.Equal(WaveManager.WaveStatus.GameOver, Status);
        }
    }
}
