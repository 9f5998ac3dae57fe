/*
 * Plays the game scene through its wave cycle and checks its screens and rules. TcTest loads
 * MASTERscene and plays to a chosen status of wave 0. It also waits for and defuses every bomb of
 * a wave, and advances to the end screen's Next button. WaveTests chain these helpers with UI
 * commands to check the status order across two waves, the intro countdown and boss headline, the
 * timer's formats and warnings, the end-screen tally, perk selection, each perk's effect on the
 * code that reads it, and endless cycling of wave settings. The usual order is StartGame,
 * DefuseAll, ToEndScreen, then WaveEndNextButton into perk selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Google2u;
using Host;
using SmartLocalization;
using TextFx;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static WaveManager.WaveStatus;

namespace Game.Tests
{
    /// <summary>Helpers of the wave and meta tests (TC): the game scene up to its first wave, its screens and bombs.</summary>
    public abstract class TcTest : GameTest
    {
        protected static WaveManager Waves => WaveManager.Instance;

        /// <summary>
        /// Returns the string a Unity UI Text currently shows, for comparison with expected
        /// formatted values.
        /// </summary>
        protected static string Text(string name) => Any<Text>(name).text;

        /// <summary>Whether the menu screen of that name is shown and takes clicks (its content's CanvasGroup).</summary>
        protected static bool Ready(string screen) => Find(screen + "Content") is GameObject g && g.GetComponent<CanvasGroup>().interactable;

        /// <summary>A hit on the player where it stands.</summary>
        protected static void Hurt(float amount) => PhysicsPlayer.Instance.Damage(amount, PhysicsPlayer.Instance.transform.position, DamageType.Default);

        /// <summary>MASTERscene through the intro and the first special event (looking left when told) to the given status of wave 0.</summary>
        protected void StartGame(WaveManager.WaveStatus until = Active)
        {
            // A fresh load restarts from the intro, and the wanted status must be reached within
            // 25 s.
            Load("MASTERscene");
            Play(() => Waves.CurrentWaveStatus == until, 25, until.ToString());
        }

        /// <summary>Waits for the wave's last bomb and defuses them all, as a bomb does when its defuse time is full.</summary>
        protected static void DefuseAll()
        {
            // TotalBombs reaching the wave's Bombs setting means every bomb has been spawned; up
            // to 40 s is allowed for this.
            RunUntil(() => BombSpawner.Instance.TotalBombs == Waves.CurrentWaveSettings.Bombs, 40, "the last bomb");
            DefuseActiveBombs();
        }

        /// <summary>Runs until the wave end screen shows its Next button (a click skips the tally) and its slow motion has set in.</summary>
        protected void ToEndScreen()
        {
            RunUntil(() => WaveEndScreen.Instance.IsVisible, 15, "the end screen");
            // The click skips the tally count, so the Next button appears within 2 s instead of
            // after the count finishes.
            Cmd("click");
            RunUntil(() => Find("WaveEndNextButton") && Ready("WaveEndScreen"), 2, "the Next button");
            Run(1);
        }
    }

    public class WaveTests : TcTest
    {
        [Fact]
        public void J36_wave_cycle_runs_from_the_intro_through_a_lost_wave_to_the_next_wave()
        {
            Load("MASTERscene");
            // Statuses are recorded in the order they change, starting from the one right after
            // the load.
            var seen = new List<WaveManager.WaveStatus> { Waves.CurrentWaveStatus };
            int wave = -1, starts = 0;
            // Counts WaveStart events and keeps the last wave index they carried.
            Waves.WaveStart += w => { starts++; wave = w; };
            bool perkScreen = false;
            Play(() =>
            {
                // Only a change is appended, so a status held over many frames appears once.
                if (seen.Last() != Waves.CurrentWaveStatus) seen.Add(Waves.CurrentWaveStatus);
                perkScreen |= PerkSelectScreen.Instance.IsVisible;
                PhysicsPlayer.Instance.FullHeal(); // the player only stands: the enemies that reach him do not end the run first
                // Presses Next whenever the end screen is ready, so the cycle moves on inside the
                // same loop, within 150 s in all.
                if (Ready("WaveEndScreen") && Find("WaveEndNextButton")) Cmd("ui", "WaveEndNextButton");
                return Waves.CurrentWave == 1 && Waves.WaveActive;
            }, 150, "wave 1");
            // The bombs of wave 0 exploded (nobody defused them): no perk, the next wave follows the end screen.
            var expected = new[] { Intro, WaveEndSpecialRotatePlanet, WaveEndSpecialAnimation, WarmupBeforeWaveStart, Starting, Active, WaitingOnEnemies,
                AfterWaveDelay, WaveEndSpecials, WaveManager.WaveStatus.WaveEndScreen, SelectingPerk, WarmupBeforeWaveStart, Starting, Active };
            // Matches expected as a subsequence: i advances only when a recorded status equals
            // expected[i]. Extra statuses in between are tolerated, but the listed ones must occur
            // in this order, and i must reach the end.
            int i = 0;
            foreach (var s in seen) if (i < expected.Length && s == expected[i]) i++;
            Assert.True(i == expected.Length, "statuses: " + string.Join(",", seen));
            // WaveStart fired twice, and the last index it carried was 1.
            Assert.Equal((1, 2), (wave, starts));
            Assert.False(perkScreen);
            // Right after wave 1 turns active, its timer still equals that row's full
            // WaveDuration, compared to one decimal place.
            Assert.Equal(GSWaves.Instance.Rows[1].WaveDuration, Waves.WaveTimeLeft, 1);
            Assert.True(Waves.PlanetStabilityLeft < 90); // two craters more than the special event's
        }

        [Fact]
        public void J37_wave_intro_counts_down_3_2_1_then_shows_the_go_text()
        {
            // Stops in warmup, before the countdown, so the loop below sees all three numbers.
            StartGame(WarmupBeforeWaveStart);
            RunUntil(() => Find("WaveIntroText"), 3, "the wave label");
            // Labels count from one, so wave index 0 reads "Wave 1".
            Assert.Equal("Wave 1", Any<TextMesh>("WaveIntroText").text);
            var order = new List<string>();
            // Steps frame by frame for up to 4 s until GoText appears, recording each countdown
            // object as it shows. A number shown over many frames is added once, because only a
            // change from the last entry is recorded.
            for (float t = 0; t < 4 && !Find("GoText"); t += Frame)
            {
                var shown = new[] { "Countdown3", "Countdown2", "Countdown1" }.FirstOrDefault(n => Find(n));
                if (shown != null && (order.Count == 0 || order.Last() != shown)) order.Add(shown);
                Step();
            }
            Assert.Equal(new[] { "Countdown3", "Countdown2", "Countdown1" }, order);
            // The wave is already Active by the time GO! shows.
            Assert.Equal(Active, Waves.CurrentWaveStatus);
            Assert.Equal("GO!", Any<TextMesh>("GoText").text);
            Assert.Null(Find("BossText"));
            Run(3.5f);
            Assert.Null(Find("WaveIntroText")); // faded out after the wave start

            Load("MASTERscene"); // the intro starts wave 4 instead, the jetpack twins: a boss headline and its subline
            // With the private index at 3, the intro starts index 4, which is labelled "Wave 5"
            // because labels count from one.
            Waves.Set("_currentWave", 3);
            RunUntil(() => Find("BossSubline"), 12, "the boss subline");
            Assert.Equal(("Wave 5", "BOSS: JETPACK TWINS", "Two of them. Watch the sky"),
                (Any<TextMesh>("WaveIntroText").text, Any<TextMesh>("BossText").text, Any<TextMesh>("BossSubline").text));
            Assert.NotNull(Find("BossText"));
            Assert.Null(Find("GoText"));
        }

        [Fact]
        public void J38_timer_shows_m_ss_cc_warns_at_30_and_10_seconds_and_turns_red_at_5()
        {
            StartGame();
            // After about a second the timer reads 1:13 or 1:14 followed by hundredths. Both
            // seconds are accepted to absorb frame timing, and the bomb timer must match the same
            // pattern.
            Run(1);
            var time = Any<TextFxNative>("WaveTime"); // the text as the TextFx stand-in keeps it
            Assert.Matches(@"^1:1[34]:\d\d$", time.Text);
            Assert.Matches(@"^1:1[34]:\d\d$", Any<TextFxNative>("BombTime").Text);
            Assert.Equal("1", Text("WaveNumber"));
            // The score reads 00:ss:mmm, built from TotalScoreTime's seconds and milliseconds
            // padded to 2 and 3 digits; for 1.25 s that is 00:01:250.
            var score = TimeSpan.FromSeconds(Waves.TotalScoreTime);
            Assert.Equal($"00:{score.Seconds:D2}:{score.Milliseconds:D3}", Text("Score"));
            Assert.Null(Find("Warning30s"));

            // Each threshold is awaited half a second past its mark, so the warning has had time
            // to show.
            RunUntil(() => Waves.WaveTimeLeft < 29.5f, 50, "30 s left");
            Assert.NotNull(Find("Warning30s"));
            Assert.Null(Find("Warning10s"));
            // Under a minute the minutes are dropped, leaving seconds and hundredths such as
            // 29:87.
            Assert.Matches(@"^29:\d\d$", time.Text);
            RunUntil(() => Waves.WaveTimeLeft < 9.5f, 25, "10 s left");
            Assert.NotNull(Find("Warning10s"));
            // Below 10 s the text is grey; below 5 s it turns red.
            Assert.Equal(Color.grey, time.m_textColour);
            RunUntil(() => Waves.WaveTimeLeft < 4.5f, 6, "5 s left");
            Assert.Matches(@"^04:\d\d$", time.Text);
            Assert.Equal(Color.red, time.m_textColour);
            // WaveTimeCopy must render the very same mesh as the timer, and its scale must change
            // within 0.25 s.
            var copy = Any<MeshFilter>("WaveTimeCopy");
            Assert.Same(time.MMesh, copy.sharedMesh);
            var scale = copy.transform.localScale;
            Run(0.25f);
            Assert.NotEqual(scale, copy.transform.localScale); // pulses
        }

        [Fact]
        public void J39_clean_wave_outro_and_end_screen_tally_then_next_opens_the_perks()
        {
            StartGame();
            DefuseAll();
            // Bonus and score are captured right after defusing, before the end screen starts
            // counting toward them.
            float bonus = Waves.DefuseBonusTime, score = Waves.TotalScoreTime;
            Assert.True(bonus > 0);
            RunUntil(() => Find("WaveOutroText"), 7, "the outro");
            Assert.Equal("Wave 1", Any<TextMesh>("WaveOutroText").text);
            Assert.NotNull(Find("AllBombsDefused"));
            RunUntil(() => WaveEndScreen.Instance.IsVisible, 8, "the end screen");
            // The Next button is absent while the tally is still counting.
            Assert.Null(Find("WaveEndNextButton"));
            Run(0.5f);
            Assert.NotEqual(score.ToString("N3"), Text("TotalScoreText")); // still counting
            Cmd("click"); // skips the tally
            Step();
            Assert.NotNull(Find("WaveEndNextButton"));
            // After the skip every field shows its final value: 2 of the wave's 2 bombs, bonus and
            // score to 3 decimals with N3, and the wave time with " s". Stability is rounded up to
            // a whole percent, so 87.2 shows as 88%.
            Assert.Equal("2/2", Text("BombsDefusedText"));
            Assert.Equal(bonus.ToString("N3"), Text("DefusalBonusText"));
            Assert.Equal(score.ToString("N3"), Text("TotalScoreText"));
            Assert.Equal(Waves.CurrentWaveTime.ToString("N3") + " s", Text("WaveTimeText"));
            Assert.Equal(Mathf.CeilToInt(Waves.PlanetStabilityLeft) + "%", Text("StabilityLeftText"));
            Assert.NotNull(Find("PerkUnlocked"));
            Assert.NotNull(Find("NewHighscore")); // the first score beats the empty table
            Assert.Null(Find("BossPointsRow"));
            // The screen must become interactable within 1 s, and 4 more seconds let the time
            // scale settle at 0.1.
            RunUntil(() => Ready("WaveEndScreen"), 1, "the interactable screen");
            Run(4);
            Assert.Equal(0.1f, Time.timeScale, 3); // the menu's slow motion
            // Next switches the status to SelectingPerk at once; the perk screen then appears
            // within 2 s, and the end screen stops taking clicks.
            Cmd("ui", "WaveEndNextButton");
            Assert.Equal(SelectingPerk, Waves.CurrentWaveStatus);
            RunUntil(() => PerkSelectScreen.Instance.IsVisible, 2, "the perk selection");
            Assert.False(Ready("WaveEndScreen"));
        }

        [Fact]
        public void J40_three_pickable_perks_are_offered_and_the_picked_one_is_activated_before_the_next_wave()
        {
            StartGame();
            DefuseAll();
            ToEndScreen();
            Cmd("ui", "WaveEndNextButton");
            // Waits for the perk buttons and an interactable screen before sending any UI command.
            RunUntil(() => Find("PerkButton1") && Ready("PerkSelectScreen"), 3, "the first perk button");
            Assert.NotNull(Find("PerkTutorial")); // the first time only
            // The shown tutorial is recorded in PlayerPrefs, so later perk selections skip it.
            Assert.Equal(1, PlayerPrefs.GetInt("perkTutorialShown"));
            Cmd("ui", "PerkTutorialContinueButton");
            Assert.Null(Find("PerkTutorial"));
            // Reads the perk offered by each of PerkButton1 to 3; Distinct must leave three, so no
            // perk is offered twice.
            var offered = Enumerable.Range(1, 3).Select(i => Any<PerkButton>("PerkButton" + i).Perk).ToList();
            Assert.Equal(3, offered.Distinct().Count());
            Assert.DoesNotContain(offered, p => p is FullHealth); // only at half health or less
            var first = Any<PerkButton>("PerkButton1");
            // The button's Description text, found including inactive children, must equal the
            // localized value under Perk.<name>.Description.
            Assert.Equal(LanguageManager.Instance.GetTextValue("Perk." + offered[0].name + ".Description"), first.GetComponentsInChildren<Text>(true).First(t => t.name == "Description").text);

            // Clicking the first button makes its perk the only active one and removes it from the
            // private pool read through Build.Get.
            Cmd("ui", "PerkButton1");
            Assert.Equal(new[] { offered[0] }, PerkManager.Instance.ActivePerks);
            Assert.DoesNotContain(offered[0], (List<PerkBase>)Build.Get(PerkManager.Instance, "_allPerks"));
            // After the pick the game runs into wave 1, where the time scale must be back to 1 and
            // the camera parent back at its origin.
            Play(() => Waves.CurrentWave == 1 && Waves.WaveActive, 30, "the next wave");
            Assert.False(PerkSelectScreen.Instance.IsVisible);
            Assert.Equal(1, Time.timeScale);
            Assert.Equal(Vector3.zero, Any<Transform>("CameraParent").localPosition); // zoomed back in
        }

        /// <summary>
        /// Finds every concrete PerkBase subclass in that assembly and makes one case per type
        /// name. A perk type without a case in J41's switch fails on its default branch.
        /// </summary>
        public static IEnumerable<object[]> Perks => typeof(PerkBase).Assembly.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(PerkBase)) && !t.IsAbstract).Select(t => new object[] { t.Name });

        /// <summary>
        /// J41: each perk's Activate changes its GlobalModifier value (or particle), and the game code that reads it
        /// behaves differently afterwards: measured before and after activation in the same running wave.
        /// </summary>
        [Theory, MemberData(nameof(Perks))]
        public void J41_perk_changes_what_its_reader_does(string name)
        {
            // Each case loads the perk asset by type name from Resources/Perks and measures its
            // reader within the same running wave 0.
            StartGame();
            var perk = Resources.Load<PerkBase>("Perks/" + name);
            var player = PhysicsPlayer.Instance;
            var weapon = player.ActiveWeapon;
            var body = player.GetComponent<Rigidbody>();
            var row = GSWeapons.Instance.GetRow(GSWeapons.rowIds.Default);
            float Speed(bool jetpack) // top speed with the touchpad pushed to the rim
            {
                // The tank is refilled so the jetpack can run through the whole measurement.
                player.RefillJetpackFuel();
                if (jetpack) player.Jetpack(true);
                Cmd("touch", "0.5", "0.1");
                // The first half second brings the player up to speed. The displacement over the
                // second half, flattened onto the tangent plane at its start and divided by 0.5,
                // gives units per second: 4 units covered gives 8.
                Run(0.5f);
                var from = player.transform.position;
                Run(0.5f);
                float v = Vector3.ProjectOnPlane(player.transform.position - from, from).magnitude / 0.5f;
                // Touch is released and the jetpack switched off, then 2 s pass before the next
                // measurement starts.
                GvrController.IsTouching = false;
                player.Jetpack(false);
                Run(2);
                return v;
            }
            float Refuel()
            {
                // The tank is emptied and 3 s pass, past the refuel delay, so the next one-second
                // gain measures the steady refuel rate.
                player.EmptyJetpack();
                Run(3);
                float start = player.JetpackTimeRemaining;
                Run(1);
                return player.JetpackTimeRemaining - start;
            }
            float before;
            switch (name)
            {
                case nameof(Berserker):
                    // The player is hurt from 100 down to 60 before activation. Weapon damage must
                    // then rise 1.4 times, and the particle emission rate must be 20.
                    Hurt(40);
                    before = weapon.Damage;
                    perk.Activate();
                    Step();
                    Assert.Equal(before * 1.4f, weapon.Damage, 3);
                    Assert.Equal(20, Find("BerserkParticles").GetComponentInChildren<ParticleSystem>().emission.rate.constant);
                    break;
                case nameof(BiggerDefuseRadius):
                    perk.Activate();
                    // The bomb already active keeps scale 1, while only the bomb spawned after
                    // activation gets the 1.3 defuse area and the big bar material. Split(' ')[0]
                    // drops the suffix Unity appends to an instanced material's name, such as "
                    // (Instance)".
                    var bomb = PathologicalGames.PoolManager.Bombs.Spawn(Assets.Bomb);
                    Assert.Equal(Vector3.one, BombSpawner.Instance.ActiveBombs[0].GetComponentInChildren<BombBase>().DefuseParent.localScale);
                    Assert.Equal(Vector3.one * 1.3f, bomb.GetComponentInChildren<BombBase>().DefuseParent.localScale);
                    Assert.Equal("DefuseBarBig", bomb.GetComponentInChildren<CircularBar>().GetComponent<Renderer>().sharedMaterial.name.Split(' ')[0]);
                    break;
                case nameof(CombatJetpack):
                    perk.Activate();
                    before = weapon.Damage;
                    GvrController.IsTouching = true; // keeps the jetpack on
                    player.Jetpack(true);
                    Step();
                    // Flying with the perk moves the player onto the Player_CombatJetpack layer,
                    // enables the trigger's collider and raises weapon damage 1.5 times.
                    Assert.Equal(LayerMask.NameToLayer("Player_CombatJetpack"), player.gameObject.layer);
                    Assert.True(player.GetComponentInChildren<CombatJetpackTrigger>().GetComponent<Collider>().enabled);
                    Assert.Equal(before * 1.5f, weapon.Damage, 3);
                    break;
                case nameof(DroneAttack):
                    // One frame runs first, so the GunParent is checked in its settled state
                    // before activation.
                    Step();
                    Assert.Null(Any<Transform>("GunParent").GetComponentInChildren<RALVONO.Weapons.DroneWeapon>());
                    perk.Activate();
                    Step();
                    Assert.NotNull(Any<Transform>("GunParent").GetComponentInChildren<RALVONO.Weapons.DroneWeapon>());
                    break;
                case nameof(DroneShield):
                    // 10 damage before the shield leaves 90, and the 10 after it is absorbed, so
                    // health stays 90 while the shield's collider is enabled.
                    Hurt(10);
                    perk.Activate();
                    Hurt(10);
                    Assert.Equal(90, player.Health);
                    Assert.True(Any<Collider>("DroneShield").enabled);
                    break;
                case nameof(FasterDefuseSpeed):
                    var spawner = BombSpawner.Instance;
                    // Once the bombs have landed, the body is placed 4 units from the first bomb.
                    // The offset toward the player is flattened onto the tangent plane at the bomb
                    // and scaled to 4, and the sum is pushed back onto the sphere of the planet's
                    // radius.
                    RunUntil(() => spawner.AllBombsLanded, 20, "the bomb landing");
                    var bar = spawner.ActiveBombs[0].GetComponentInChildren<CircularBar>();
                    var to = spawner.ActiveBombs[0].transform.position;
                    body.position = (to + Vector3.ProjectOnPlane(player.transform.position - to, to).normalized * 4).normalized * World.PlanetRadius;
                    RunUntil(() => bar.FillAmount > 0, 1, "defusing");
                    // Fill measures the bar's gain over one second. After activation the gain must
                    // be 1.3 times larger, so 0.2 per second becomes 0.26.
                    float Fill() { float f = bar.FillAmount; Run(1); return bar.FillAmount - f; }
                    before = Fill();
                    perk.Activate();
                    Assert.Equal(before * 1.3f, Fill(), 2);
                    Assert.NotNull(Find("AdditionalDefusalParticle"));
                    break;
                case nameof(FasterJetpackRefuel):
                    // The refuel rate after activation must be 1.3 times the earlier one. The fuel
                    // display also takes the colour given here, and a solar glow particle appears
                    // under the bar's private particle parent.
                    before = Refuel();
                    perk.Activate();
                    Assert.Equal(before * 1.3f, Refuel(), 2);
                    Assert.Equal(new Color(1, 0.8f, 0.2f), player.JetpackTimeDisplay.Color);
                    Assert.Contains(((Transform)Build.Get(JetpackBar.Instance, "_particleParrent")).GetComponentsInChildren<ParticleSystem>(), p => p.name.StartsWith("FXSolarFuelGlow"));
                    break;
                case nameof(FullHealth):
                    // FullHealth cannot be picked at full health. After losing 50 of 100, leaving
                    // half, it can be picked and restores 100.
                    Assert.False(perk.CanBePicked);
                    Hurt(50);
                    Assert.True(perk.CanBePicked);
                    perk.Activate();
                    Assert.Equal(100, player.Health);
                    break;
                case nameof(HealthRegen):
                    // Without the perk, 2.5 s after a 20-point hit health is still 80. With the
                    // perk, one second adds 1 to reach 81, and the drone's healing beam plays.
                    Hurt(20);
                    Run(2.5f);
                    Assert.Equal(80, player.Health);
                    perk.Activate();
                    Run(1);
                    Assert.Equal(81, player.Health, 1);
                    Assert.Contains(Any<PlayerDrone>("PlayerDrone").GetComponentsInChildren<ParticleSystem>(), p => p.isPlaying); // the healing beam
                    break;
                case nameof(HigherSpeed):
                    // Top walking speed must rise 1.3 times, compared to one decimal, and the
                    // glowing footsteps become the manager's normal footsteps.
                    before = Speed(false);
                    perk.Activate();
                    Assert.Equal(before * 1.3f, Speed(false), 1);
                    Assert.Same(Any<ParticleSystem>("GlowingFootsteps"), Build.Get(PlayerFootstepManager.Instance, "_normalFootsteps"));
                    break;
                case nameof(HigherWeaponDroprate): // weapons drop from wave 1 on: pick another perk to get there
                    // Plays out wave 0 and picks whichever of the first two buttons is not this
                    // perk, so this perk stays unactivated until wave 1.
                    DefuseAll();
                    ToEndScreen();
                    Cmd("ui", "WaveEndNextButton");
                    RunUntil(() => Find("PerkButton2") && Ready("PerkSelectScreen"), 3, "the perk buttons");
                    Cmd("ui", Any<PerkButton>("PerkButton1").Perk == perk ? "PerkButton2" : "PerkButton1");
                    Play(() => Waves.CurrentWave == 1 && Waves.WaveActive, 30, "wave 1");
                    var pickups = RALVONO.Pickup.PickupManager.Instance;
                    float NextWeaponTime() // a far shotgun pickup is lost, the next death drops it again and restarts the timer
                    {
                        // Each call spawns a shotgun pickup and reports it lost, so the next death
                        // drops a weapon again. It then seeds Unity's random generator with 7 so
                        // the draw repeats, kills an enemy and reads the private next-weapon
                        // timer.
                        var lost = PathologicalGames.PoolManager.Pickups.Spawn(PickupSetup.Instance.WeaponPickupPrefab.transform).GetComponent<RALVONO.Pickup.WeaponPickup>();
                        lost.SetWeapon(GSWeapons.rowIds.Shotgun);
                        pickups.OnPickupDespawned(lost, true);
                        UnityEngine.Random.InitState(7);
                        pickups.OnEnemyDies(Assets.EnemyPrefabs[0], Vector3.zero);
                        return (float)Build.Get(pickups, "_nextWeaponTime");
                    }
                    NextWeaponTime(); // the same last weapon before both
                    before = NextWeaponTime();
                    perk.Activate();
                    // After activation the timer must be the earlier value divided by 1.3, so 13
                    // becomes 10.
                    Assert.Equal(before / 1.3f, NextWeaponTime(), 3);
                    break;
                case nameof(JetpackAttack):
                    // The gun is disarmed so only the jetpack attack can lower the tank's health;
                    // the tank stands 10 units along forward, and a second passes before its
                    // health is sampled.
                    Disarm();
                    var enemy = EnemySpawn.Instance.SpawnEnemyManually(player.transform.position + player.transform.forward * 10, Assets.EnemyPrefabs[0]);
                    Run(1);
                    before = enemy.Health;
                    perk.Activate();
                    player.Jetpack(true);
                    Step();
                    // One frame of flight with the perk must take exactly 1 health.
                    Assert.Equal(before - 1, enemy.Health, 3);
                    Assert.NotNull(player.GetComponentsInChildren<ParticleSystem>().FirstOrDefault(p => p.name.StartsWith("FXJetPackAttack")));
                    break;
                case nameof(JetpackOverdrive):
                    // Jetpack top speed must rise 1.3 times, and the faster icon replaces the
                    // normal one.
                    before = Speed(true);
                    perk.Activate();
                    Assert.Equal(before * 1.3f, Speed(true), 1);
                    Assert.NotNull(Find("FasterIcon"));
                    Assert.Null(Find("NormalIcon"));
                    break;
                case nameof(MoreHealthPerk):
                    perk.Activate();
                    // Both the maximum and the current health become 130, up from 100, and the
                    // health bar widens 1.3 times.
                    Assert.Equal((130, 130f), (player.MaxHealth, player.Health));
                    Assert.Equal(1.3f, Any<PlayerHealthDisplay>("HealthBar").transform.localScale.x, 3);
                    break;
                case nameof(MoreJetpackFuel):
                    perk.Activate();
                    player.RefillJetpackFuel();
                    // After a refill, both the maximum and the remaining fuel read 6.5, and the
                    // fuel bar widens 1.3 times.
                    Assert.Equal(6.5f, player.MaxJetpackTime, 3);
                    Assert.Equal(6.5f, player.JetpackTimeRemaining, 3);
                    Assert.Equal(1.3f, Any<JetpackBar>("JetpackBar").transform.localScale.x, 3);
                    break;
                case nameof(MoreWeaponPickupAmmo):
                    perk.Activate();
                    player.EquipWeapon(GSWeapons.rowIds.Shotgun);
                    // A shotgun equipped after activation gets its table ammo plus 4.
                    Assert.Equal(GSWeapons.Instance.GetRow(GSWeapons.rowIds.Shotgun).AvailableTime + 4, player.ActiveWeapon.CurrentAvailableTime, 3);
                    break;
                case nameof(StrongerDefaultWeapon):
                    Assert.Equal(row.Damage, weapon.Damage, 3);
                    perk.Activate();
                    Assert.Equal(row.Damage * 1.5f, weapon.Damage, 3);
                    // The projectile choice is a non-public method, called by reflection; after
                    // activation it returns PlayerBulletStrong.
                    var projectile = weapon.GetType().GetMethod("GetProjectileToSpawn", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                    Assert.Equal("PlayerBulletStrong", ((GameObject)projectile.Invoke(weapon, null)).name);
                    break;
                case nameof(WeaponRadius):
                    before = weapon.Range;
                    perk.Activate();
                    // Range grows 1.2 times both for the equipped default gun and for a weapon
                    // equipped later, checked on Electro against its table range.
                    Assert.Equal(before * 1.2f, weapon.Range, 3);
                    player.EquipWeapon(GSWeapons.rowIds.Electro);
                    Assert.Equal(GSWeapons.Instance.GetRow(GSWeapons.rowIds.Electro).Range * 1.2f, player.ActiveWeapon.Range, 3);
                    break;
                default:
                    // Reached by any perk type that has no case above.
                    throw new ArgumentException("no check for the perk " + name);
            }
        }

        [Fact]
        public void Endless_mode_past_the_last_wave_row_cycles_the_last_three_rows()
        {
            var waves = Build.Go<WaveManager>("WaveManager"); // no frame runs: only the settings are read
            var rows = GSWaves.Instance.Rows;
            Assert.Equal(11, rows.Count);
            // Each pair is a wave index and its expected row. Indices 0 to 10 map to their own
            // row, and later ones cycle rows 8 to 10 as 8 + (wave − 11) % 3. For example, 20 gives
            // 8 + 9 % 3 = 8 and 22 gives 8 + 11 % 3 = 10.
            foreach (var (wave, row) in new[] { (0, 0), (10, 10), (11, 8), (12, 9), (13, 10), (14, 8), (20, 8), (22, 10) })
            {
                // The private index is set directly. Each check compares the very same row object,
                // the endless flag (true for any index over 10) and that row's damage multiplier.
                waves.Set("_currentWave", wave);
                Assert.Same(rows[row], waves.CurrentWaveSettings);
                Assert.Equal(wave > 10, waves.IsInEndlessMode);
                Assert.Equal(rows[row].DamageMultiplier, waves.GlobalDamageMultiplier);
            }
        }
    }
}
