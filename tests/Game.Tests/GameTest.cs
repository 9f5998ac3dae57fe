using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Google2u;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Runs the game as the start program joins it: a scene from the host's builders, then frames
    /// of the engine stand-in. Every test starts from a fresh load and leaves nothing behind.
    /// Input goes in as the start's input file gives it (Cmd); objects are looked up by name as the screen holds them.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected const float Frame = Host.Program.FrameTime;

        readonly InputScript _input = new InputScript(null);

        protected GameTest()
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            ResetController();
        }

        /// <summary>Loads a scene as the start does and runs its first frames.</summary>
        protected static void Load(string scene, int seed = 1)
        {
            Engine.Reset();
            Host.Program.Start(scene, seed);
            Run(2 * Frame);
        }

        /// <summary>Runs the player loop for a number of unscaled game seconds, calling the action (if any) after each frame.</summary>
        protected static void Run(float seconds, Action each = null)
        {
            for (float t = 0; t < seconds; t += Frame)
            {
                Step();
                each?.Invoke();
            }
        }

        /// <summary>Runs frames until the condition holds; fails after the given game seconds.</summary>
        protected static void RunUntil(Func<bool> condition, float seconds, string what)
        {
            for (float t = 0; t < seconds; t += Frame)
            {
                if (condition()) return;
                Step();
            }
            Assert.True(condition(), what + " did not happen within " + seconds + " s");
        }

        /// <summary>One frame; the controller's one-frame flags are cleared after it.</summary>
        protected static void Step()
        {
            Engine.Step(Frame);
            GvrController.ClickButtonDown = GvrController.ClickButtonUp = GvrController.AppButtonDown = false;
        }

        /// <summary>
        /// Runs frames until the condition holds, with real time for the pathfinding thread between them (game
        /// frames run much faster than real ones); fails after 3 real seconds.
        /// </summary>
        protected static void WaitForWorker(Func<bool> condition, string what)
        {
            var end = DateTime.UtcNow.AddSeconds(3);
            while (!condition() && DateTime.UtcNow < end)
            {
                Engine.Step(Frame);
                Thread.Sleep(2);
            }
            Assert.True(condition(), what + " did not come from the pathfinding thread");
        }

        /// <summary>An input-file command, e.g. Cmd("ui", "StartButton") or Cmd("touch", "0.5", "0.15").</summary>
        protected void Cmd(params string[] words) => _input.Run(words);

        /// <summary>The first active object of that name, or null.</summary>
        protected static GameObject Find(string name) => Host.Screen.Objects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);

        protected static T Find<T>(string name) where T : Component => Find(name)?.GetComponent<T>();

        /// <summary>The component of the first object of that name that has one, active or not.</summary>
        protected static T Any<T>(string name) where T : Component =>
            Host.Screen.Objects().Where(g => g.name == name).Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);

        /// <summary>Whether a sound effect of that clip is playing.</summary>
        protected static bool Playing(string clip) => Host.Screen.Objects().Any(g => g.activeInHierarchy && g.GetComponent<AudioSource>() is AudioSource s && s.isPlaying && s.clip != null && s.clip.name == clip);

        /// <summary>
        /// MASTERscene until its level is generated (enemies enabled before that stay unset). A wave above 0 is
        /// set as the one the intro starts (the wave number has no public setter).
        /// </summary>
        protected static void LoadGenerated(float seconds, int wave = 0)
        {
            Load("MASTERscene");
            if (wave > 0) WaveManager.Instance.Set("_currentWave", wave - 1);
            RunUntil(() => !LevelGenerationSetup.Generating, seconds, "the level generation");
        }

        /// <summary>
        /// Runs until the condition holds as the player plays: steering as told (Cmd("steer", ...)) and turning the
        /// head to each look hint that shows (its arrow; the text shows only on the first hints).
        /// </summary>
        protected void Play(Func<bool> condition, float seconds, string what) => RunUntil(() =>
        {
            _input.Apply(0);
            foreach (var side in new[] { "Left", "Right" })
                if (Find("Look" + side + "Arrow")) Cmd("look", "Gaze" + side);
            return condition();
        }, seconds, what);

        /// <summary>Runs until that many bombs have been launched and all of them have landed.</summary>
        protected static void WaitForBombsLanded(int count, float seconds) =>
            RunUntil(() => BombSpawner.Instance.TotalBombs == count && BombSpawner.Instance.AllBombsLanded, seconds, count + " landed bombs");

        /// <summary>
        /// Defuses the active bombs as a bomb does when its defuse time is full (SetDestroy(false), then
        /// BombDefused): the game's own WaveManager.DebugEndWaveBombDefuse.
        /// </summary>
        protected static void DefuseActiveBombs() =>
            typeof(WaveManager).GetMethod("DebugEndWaveBombDefuse", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(WaveManager.Instance, null);

        /// <summary>
        /// Keeps the player's gun from hurting enemies under test: an empty special weapon aims but never
        /// fires (WeaponBase.CanShoot), and only a shot switches back to the default gun.
        /// </summary>
        protected static void Disarm()
        {
            PhysicsPlayer.Instance.EquipWeapon(GSWeapons.rowIds.Shotgun);
            PhysicsPlayer.Instance.ActiveWeapon.CurrentAvailableTime = 0;
        }

        private static void ResetController()
        {
            GvrController.TouchPos = new Vector2(0.5f, 0.5f);
            GvrController.IsTouching = false;
            GvrController.ClickButtonDown = GvrController.ClickButtonUp = GvrController.AppButtonDown = false;
            GvrController.State = GvrConnectionState.Connected;
        }

        public void Dispose()
        {
            Engine.Reset();
            ResetController();
        }
    }
}
