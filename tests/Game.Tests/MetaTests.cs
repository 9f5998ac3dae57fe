/*
 * Exercises the game's meta features end to end with the GameTest helpers. Each fact loads a scene
 * or starts a game, drives it with input-file commands and fixed frames, then asserts on what
 * objects, mixer volumes, transforms and saved scores show. Time moves only through Run, Step,
 * RunUntil and Play, so every timed assertion depends on how many frames have passed since the
 * last input. The last fact fills the highscore table directly, without loading a scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using _BelsaLia.Scripts.UI;
using Host;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;
using static WaveManager.WaveStatus;

namespace Game.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each fact, so the GameTest constructor and Dispose reset the
    /// engine and the controller around it; the assembly runs tests one at a time because that
    /// state is static.
    /// </summary>
    public class MetaTests : TcTest
    {
        [Fact]
        public void J42_game_over_asks_initials_for_a_table_score_else_shows_the_table()
        {
            StartGame();
            // Five seconds of play before the fatal hit is what makes the score above 4.
            Run(5);
            Hurt(1000);
            float score = Waves.TotalScoreTime;
            Assert.True(score > 4);
            Assert.Equal(GameOver, Waves.CurrentWaveStatus);
            Assert.False(PauseManager.Instance.AllowPause);
            Run(1.8f);
            // Game over has lasted about 1.8 s here, so the entry must still be hidden; the
            // RunUntil below gives it two more seconds.
            Assert.False(HighscoreEnterName.Instance.IsVisible); // after 2 s
            RunUntil(() => Ready("HighscoreEnterName"), 2, "the name entry");
            // The constructor set the invariant culture, so N3 gives three decimals with a dot,
            // e.g. 5.25 shows as "5.250".
            Assert.Equal(score.ToString("N3"), Text("EnterNameScore"));
            Cmd("ui", "LetterA");
            Cmd("ui", "LetterC");
            Assert.Equal("AC", Text("EnteredInitials"));
            Cmd("ui", "LetterE");
            // The third letter completes the initials, and the entry is stored at once, with the
            // wave the game reached.
            var entry = Assert.Single(HighscoreManager.Entries);
            Assert.Equal(("ACE", score, 1), (entry.Initials, entry.Score, entry.Wave));
            RunUntil(() => Ready("GameOverScreen"), 2, "the game over screen");
            Assert.Equal(score.ToString("N3"), Text("GameOverScore"));
            Assert.Equal("ACE", Find("HighscoreEntry1").GetComponentsInChildren<Text>().First(t => t.name == "Initials").text);
            // Only one score is stored, so no second table row is active.
            Assert.Null(Find("HighscoreEntry2"));
            Run(0.5f);
            // Precision 1 compares after rounding to one decimal.
            Assert.Equal(-200, Any<Transform>("CameraParent").localPosition.z, 1); // zoomed out

            // A score that does not beat the lowest of a full table goes straight to the game over screen.
            StartGame();
            // Every score from 1000 up is far above the few seconds of play that follow, so the
            // new score cannot enter the table.
            for (int i = 0; i < HighscoreManager.MaxEntries; i++) HighscoreManager.AddHighscore("TOP", 1000 + i, 3);
            Run(1);
            Hurt(1000);
            RunUntil(() => Ready("GameOverScreen"), 4, "the game over screen");
            Assert.False(HighscoreEnterName.Instance.IsVisible);
            // The count stays at MaxEntries, so nothing was added.
            Assert.Equal(HighscoreManager.MaxEntries, HighscoreManager.Entries.Count);
        }

        [Fact]
        public void J43_app_button_pauses_after_the_intro_and_controller_loss_pauses_with_a_panel()
        {
            Load("MASTERscene"); // the app button and the connection state go to the Daydream controller stand-in
            Cmd("app"); // ignored during the intro
            // The Step gives the press a frame before the one-frame flags are cleared.
            Step();
            Run(0.5f);
            // The intro ignored the press, so time runs at full speed.
            Assert.Equal(1, Time.timeScale);
            // Play steers and turns to look hints until the first wave is active, for at most 25
            // s.
            Play(() => Waves.WaveActive, 25, "the wave");
            Cmd("app");
            Step();
            Run(1.5f);
            Assert.InRange(Time.timeScale, 0.1f, 0.9f); // fading over 3 s
            // With the earlier 1.5 s this passes the 3 s fade, so time has stopped.
            Run(1.6f);
            Assert.Equal(0, Time.timeScale);
            Assert.True(Ready("PauseMenu"));
            float left = Waves.WaveTimeLeft;
            // Run counts unscaled seconds, so one second passes while the wave timer, frozen at
            // time scale 0, must not move.
            Run(1);
            Assert.Equal(left, Waves.WaveTimeLeft);
            Cmd("ui", "ContinueButton");
            // Continuing fades the time scale back up over 3 s, so 3.1 s is just enough.
            Run(3.1f);
            Assert.Equal(1, Time.timeScale);
            Assert.False(PauseManager.Instance.IsVisible);

            // Losing the controller pauses on its own, with the same 3 s fade.
            Cmd("disconnect");
            Run(3.2f);
            Assert.Equal(0, Time.timeScale);
            Assert.True(PauseManager.Instance.IsVisible);
            Assert.Equal(1, Any<CanvasGroup>("ControllerDisconnected").alpha);
            Cmd("connect");
            // The disconnection panel fades out within about a second of the reconnect.
            Run(1.1f);
            Assert.Equal(0, Any<CanvasGroup>("ControllerDisconnected").alpha);
            Assert.Equal(0, Time.timeScale); // stays paused until Continue
        }

        [Fact]
        public void J44_music_moods_follow_menus_fights_and_bosses_and_effects_loop_once_per_clip()
        {
            StartGame();
            var audio = AudioManager.Instance;
            var mixer = (AudioMixer)Build.Get(audio, "_audioMixer"); // the mood volumes as the mixer stand-in holds them
            // Rounding to two decimals lets exact comparisons with 0 and -80 dB work; a missing
            // parameter gives NaN, which equals nothing and so fails.
            float Volume(string name) => mixer.GetFloat(name, out var v) ? (float)Math.Round(v, 2) : float.NaN;
            Run(2.1f);
            // After 2.1 s only the gameplay mood is up; both menu moods sit at -80 dB.
            Assert.Equal((0f, -80f, -80f), (Volume("VolumeNormal"), Volume("VolumeMainMenu"), Volume("VolumeMenu")));

            Cmd("app"); // a menu panel: the calm mood, music pitch follows the time scale
            Step();
            Run(1.5f);
            Assert.InRange(Time.timeScale, 0.1f, 0.9f);
            // Within one decimal: a time scale of 0.5 gives a music pitch of about 0.5.
            Assert.Equal(Time.timeScale, Volume("PitchMusic"), 1);
            RunUntil(() => Volume("VolumeMenu") == 0, 3, "the calm mood");
            Cmd("ui", "ContinueButton");
            RunUntil(() => Volume("VolumeNormal") == 0, 4, "back to the gameplay mood");

            var player = PhysicsPlayer.Instance.transform;
            // Disarmed, the player's gun cannot kill the ring before the mood changes.
            Disarm();
            // Fifteen steps of 24° make a full turn about the axis through the player, placing
            // enemies 35 units from the player all round.
            for (int i = 0; i < 15; i++)
                EnemySpawn.Instance.SpawnEnemyManually(Quaternion.AngleAxis(24 * i, player.position) * player.forward * 35 + player.position, Assets.EnemyPrefabs[1]);
            RunUntil(() => Volume("VolumeBattle") == 0, 5, "the battle mood");
            Assert.Equal(-80f, Volume("VolumeNormal"));
            audio.SetBossOverride(true); // as the boss waves do
            Run(2.1f);
            // The boss override mutes the battle mood and raises the boss mood in its place.
            Assert.Equal((0f, -80f), (Volume("VolumeBoss"), Volume("VolumeBattle")));
            EnemySpawn.Instance.BeamOutKillAllEnemies();
            PhysicsPlayer.Instance.FullHeal(); // the battle's last shots still land

            var clip = AudioClip.Create("Loop", 2);
            // The per-clip settings give this clip half volume, which PlayEffect must apply.
            THUtils.ScriptableSingleton<AudioClipSettings>.Instance.Settings.Add(clip, new AudioClipSettings.AudioClipSettingsHolder { Volume = 0.5f });
            var loop = audio.PlayEffect(clip, Vector3.zero, true);
            // While the clip loops, a second looping request for it returns null.
            Assert.Null(audio.PlayEffect(clip, Vector3.zero, true));
            Assert.Equal(0.5f, loop.volume);
            audio.StopLoopingEffect(clip);
            Assert.False(loop.isPlaying);
            // Once stopped, the same clip may loop again.
            Assert.NotNull(audio.PlayEffect(clip, Vector3.zero, true));

            var source = Build.Go<AudioSource>("AnimatedSound"); // an animation event plays an AudioSource
            source.playOnAwake = false;
            source.clip = clip;
            source.gameObject.AddComponent<PlayAudioSourceAnimEvent>().Set("_audio", source);
            // The entry clip fires a Play event 0.2 s in, so the source starts within the
            // one-second wait.
            source.gameObject.AddComponent<Animator>().EntryClip = new AnimatorClip { Length = 1, Events = { (0.2f, "Play", null) } };
            Assert.False(source.isPlaying);
            RunUntil(() => source.isPlaying, 1, "the animation's sound");

            Cmd("app"); // paused (the calm mood), then back to the menu: its own mood
            Step();
            RunUntil(() => Ready("PauseMenu"), 4, "the pause menu");
            Cmd("ui", "BackToMenuButton");
            RunUntil(() => Volume("VolumeMainMenu") == 0, 4, "the main menu mood");
        }

        [Fact]
        public void J45_camera_follows_above_the_player_turns_to_cut_scenes_and_zooms_near_bombs()
        {
            Load("MASTERscene");
            var camera = CameraAbovePlayer.Instance;
            var player = PhysicsPlayer.Instance.transform;
            Assert.True(camera.IsAbovePlayer);
            // The planet centre is the origin, so the magnitude is the camera's height: 235.
            Assert.Equal(235, camera.transform.position.magnitude, 1);
            RunUntil(() => Waves.CurrentWaveStatus == WaveEndSpecialRotatePlanet, 5, "the special event");
            // As the event starts, the camera is still above the player, within 5°.
            Assert.True(Vector3.Angle(camera.transform.position, player.position) < 5);
            RunUntil(() => camera.DistanceToViewTarget < 5, 5, "the turn to the structure");
            var structure = Any<Transform>("WaveSpecialLookAt").position;
            Assert.True(Vector3.Angle(camera.transform.position, structure) < 5, "the camera turns to the event's structure");
            // More than 30° away from the player shows it truly turned.
            Assert.True(Vector3.Angle(camera.transform.position, player.position) > 30);
            Play(() => Waves.WaveActive, 20, "the wave");
            Run(1);
            // Once the wave is active, the camera returns above the player.
            Assert.True(camera.IsAbovePlayer && Vector3.Angle(camera.transform.position, player.position) < 5);

            var at = Build.Go("SpawnPoint").transform; // a bomb lands beside the player
            // The spawn point lies above the player, at 1.2 times the player's distance from the
            // centre.
            at.position = player.position * 1.2f;
            // The target is the player's position turned 10° about the player's right axis, so the
            // bomb lands close by.
            BombSpawner.Instance.SpawnBomb(Assets.Bomb, at, Quaternion.AngleAxis(10, player.right) * player.position);
            Run(4);
            float near = camera.transform.position.magnitude;
            // Near the bomb the camera comes in from 235 to between 190 and 230.
            Assert.InRange(near, 190, 230);
            // Camera movement is held for one second; steering during that time must not move it.
            camera.PauseCameraMovement(1);
            var held = camera.transform.position;
            Cmd("touch", "0.5", "0.1");
            Run(0.9f);
            Assert.Equal(held, camera.transform.position);
            Run(1);
            // After 1.9 s in all the hold has ended, and the camera follows again.
            Assert.NotEqual(held, camera.transform.position);
        }

        [Fact]
        public void J46_a_menu_panel_brings_the_canvas_before_the_camera_with_the_pointer_and_a_click_blocker()
        {
            StartGame();
            var menu = MenuManager.Instance.transform;
            // With no panel open, the menu canvas hangs at the root of the scene.
            Assert.Null(menu.parent);
            Assert.False(UiCursor.Instance.Shown);
            Cmd("app");
            Step();
            RunUntil(() => PauseManager.Instance.IsVisible, 1, "the pause panel");
            Assert.False(Ready("PauseMenu")); // fading in
            Assert.Same(CameraAbovePlayer.Instance.transform, menu.parent);
            // The canvas sits 230 units ahead on the camera's z axis.
            Assert.Equal(new Vector3(0, 0, 230), menu.localPosition);
            Assert.True(menu.GetComponent<Canvas>().enabled);
            Assert.True(UiCursor.Instance.Shown && Find("UiCursor"));
            // Single also checks that exactly one blocker exists, inactive ones included.
            var blocker = PauseManager.Instance.GetComponentsInChildren<NonDrawingGraphic>(true).Single();
            Assert.True(blocker.gameObject.activeInHierarchy && blocker.raycastTarget);
            Run(0.4f);
            Assert.True(Ready("PauseMenu"));
            Cmd("ui", "ContinueButton");
            // The blocker turns off at once on Continue, before the fade ends.
            Assert.False(blocker.gameObject.activeInHierarchy);
            Run(0.5f);
            // Half a second later the canvas is back at the root and hidden, with the pointer
            // gone.
            Assert.Null(menu.parent);
            Assert.False(menu.GetComponent<Canvas>().enabled);
            Assert.False(UiCursor.Instance.Shown || Find("UiCursor"));

            var pressed = 0; // the controller's click release fires a press event
            var onPress = new UnityEvent();
            onPress.AddListener(() => pressed++);
            Build.Go<ControllerButtonPressEvent>("PressListener").Set("_onPress", onPress);
            // Run's first Step runs a frame and then clears the flag, so the release counts
            // exactly once.
            GvrController.ClickButtonUp = true;
            Run(0.1f);
            Assert.Equal(1, pressed);
        }

        [Fact]
        public void J47_tutorial_intro_then_the_waypoints_in_order_with_a_respawn_from_the_lava()
        {
            Load("Tutorial");
            // Loading the tutorial stores that the first run is complete.
            Assert.Equal(1, PlayerPrefs.GetInt("firstRunComplete"));
            var player = PhysicsPlayer.Instance;
            // The player stays inactive until the welcome dialog shows.
            Assert.False(player.gameObject.activeSelf);
            RunUntil(() => Find("WelcomeDialog"), 5, "the welcome dialog");
            Assert.True(player.gameObject.activeSelf);
            // Single also checks that only one waypoint marker is active.
            var marker = Host.Screen.Objects().Single(g => g.name.StartsWith("FXWayPoint") && g.activeInHierarchy).transform;
            Vector3 Spot(string waypoint) => Any<TutorialWaypoint>(waypoint).transform.position;
            Assert.Equal(Spot("MovementWaypoint"), marker.position);
            Cmd("click");
            Step();
            Assert.Null(Find("WelcomeDialog"));
            // The movement step needs its dialog shown and input unblocked before steering.
            RunUntil(() => Find("MovementDialog") && !player.BlockInput, 3, "the movement step");

            var start = player.transform.position;
            Cmd("steer", "Lava"); // off the way: falls in, no fuel to fly out
            Play(() => player.IsFallingInCrater, 30, "the fall into the lava");
            Assert.Null(Find("MovementDialog")); // left the first marker
            // The marker has moved to the jetpack waypoint.
            Assert.Equal(Spot("JetpackWaypoint"), marker.position);
            // Release stops the steering so that the respawn is not pushed off.
            Cmd("release");
            // Respawning puts the player within one unit of where the step began, alive.
            RunUntil(() => !player.IsFallingInCrater && Vector3.Distance(player.transform.position, start) < 1, 10, "the respawn");
            Assert.False(player.IsDead);

            Run(1);
            Cmd("steer", "JetpackWaypoint");
            Play(() => Find("JetpackDialog"), 15, "the jetpack step");
            Assert.Equal("JumppadWaypoint", TutorialManager.Instance.GetNextWaypoint().name);
            // The jetpack step gives 7.5 s of fuel, full.
            Assert.Equal((7.5f, 7.5f), (player.MaxJetpackTime, player.JetpackTimeRemaining));
            Assert.True(Any<JetpackBar>("JetpackBar").GetComponentInChildren<MeshBar>().gameObject.activeInHierarchy);
        }

        [Fact]
        public void J48_hud_bars_show_fuel_health_and_enemy_health_as_their_width()
        {
            StartGame();
            var player = PhysicsPlayer.Instance;
            MeshBar Bar(string parent) => Any<Transform>(parent).GetComponentInChildren<MeshBar>();
            var health = Bar("HealthBar");
            // The full width is the bar's x scale at full health; the fuel check below uses the
            // same width.
            float full = health.transform.localScale.x;
            Hurt(25);
            Step();
            // The x scale is full times the health fraction; here it must be 0.75.
            Assert.Equal(0.75f * full, health.transform.localScale.x, 3);

            var fuel = Bar("JetpackBar");
            var color = fuel.Color;
            Cmd("touch", "0.5", "0.1");
            // Touch and jetpack together burn fuel until less than 1.9 s is left.
            player.Jetpack(true);
            RunUntil(() => player.JetpackTimeRemaining < 1.9f, 5, "fuel below 40 %");
            Step();
            Assert.Equal(player.JetpackTimeRemaining / player.MaxJetpackTime * full, fuel.transform.localScale.x, 2);
            var blink = new HashSet<Color>();
            // Ten frames of colours; more than three distinct colours show the bar blinking.
            for (int i = 0; i < 10; i++, Step()) blink.Add(fuel.Color);
            Assert.True(blink.Count > 3, "the low bar blinks");
            GvrController.IsTouching = false;
            Run(0.1f);
            // Within 0.1 s of the touch ending the bar shows its first colour again.
            Assert.Equal(color, fuel.Color);

            Disarm();
            var enemy = EnemySpawn.Instance.SpawnEnemyManually(player.transform.position + player.transform.forward * 30, Assets.EnemyPrefabs[0]);
            Run(1);
            enemy.Damage(enemy.InitialHealth / 2, player.transform.position, DamageType.Default);
            Step();
            var bar = enemy.GetComponentInChildren<EnemyHealthbar>().GetComponentInChildren<MeshBar>();
            // Half the enemy's first health leaves its bar at half scale.
            Assert.Equal(0.5f, bar.transform.localScale.x, 2);
        }

        [Fact]
        public void J49_scene_helpers_place_turn_and_center_objects()
        {
            StartGame(WaveEndSpecialRotatePlanet);
            var matcap = Shader.GetGlobalMatrix("_MatCapProjection");
            Step();
            // The matrix was read before the Step; it must be set, then differ after one frame.
            Assert.NotEqual(default(Matrix4x4), matcap);
            Assert.NotEqual(matcap, Shader.GetGlobalMatrix("_MatCapProjection")); // spins with the time
            Assert.True(Any<BombMarkerCanvas>("BombMarkerCanvas").transform.position.magnitude < 1e-3f); // CenterOnPlanet under the moving camera rig

            var player = PhysicsPlayer.Instance.transform;
            var look = Build.Go<LookAtPlayer>("Looker").transform;
            look.position = new Vector3(50, 100, 0);
            Step();
            // After one frame the looker faces the player, within 0.1°.
            Assert.True(Vector3.Angle(look.forward, player.position - look.position) < 0.1f);

            var envi = Build.Go("Crack");
            // The object is inactive while its fields are set, so placement waits until it is
            // switched on.
            envi.SetActive(false);
            var spots = new[] { Build.Go("SpotA").transform, Build.Go("SpotB").transform };
            spots[1].position = new Vector3(0, 82, 5);
            var crack = Build.Go("CrackMesh").transform;
            crack.position = Vector3.one * 9;
            envi.AddComponent<EnviObjectPosition>().Set("_objectToPlace", crack).Set("_positions", spots);
            envi.SetActive(true);
            // On activation the mesh goes under one of the spots and takes that spot's position.
            Assert.Contains(crack.parent, spots);
            Assert.Equal(crack.parent.position, crack.position);

            var t = Build.Go("OnSurface").transform;
            t.position = new Vector3(3, 4, 0);
            t.PlaceOnPlanetSurface(true);
            // (3, 4, 0) has length 5, so its direction is (0.6, 0.8, 0); the object lands that
            // direction times the planet radius from the centre, with its up along that line.
            Assert.Equal(new Vector3(0.6f, 0.8f, 0) * World.PlanetRadius, t.position);
            Assert.True(Vector3.Angle(t.up, t.position) < 0.1f);
        }

        [Fact]
        public void A_full_highscore_table_takes_a_better_score_in_order_and_pushes_out_its_lowest()
        {
            PlayerPrefs.Open(null);
            // The full table holds scores 10, 11, … up to 10 + MaxEntries - 1.
            for (int i = 0; i < HighscoreManager.MaxEntries; i++) HighscoreManager.AddHighscore("F" + i, 10 + i, 1);
            HighscoreManager.AddHighscore("EQ", 10, 1); // the lowest must be beaten
            // 15.5 falls between the stored scores, so it must be put in order, not at an end.
            HighscoreManager.AddHighscore("NEW", 15.5f, 5);
            var entries = HighscoreManager.Entries;
            Assert.Equal(HighscoreManager.MaxEntries, entries.Count);
            Assert.Equal(entries.OrderByDescending(e => e.Score).Select(e => e.Score), entries.Select(e => e.Score));
            Assert.Contains(("NEW", 15.5f, 5), entries.Select(e => (e.Initials, e.Score, e.Wave)));
            Assert.DoesNotContain(entries, e => e.Initials == "F0" || e.Initials == "EQ"); // pushed out, refused
            // With F0 (10) pushed out, the lowest score left is F1's 11.
            Assert.Equal(11f, HighscoreManager.LowestHighscore);
        }
    }
}
