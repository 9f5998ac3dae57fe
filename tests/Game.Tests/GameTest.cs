using System;
using System.Globalization;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Runs the game as the start program joins it: a scene from the host's builders, then frames
    /// of the engine stand-in. Every test starts from a fresh load and leaves nothing behind.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected const float Frame = Host.Program.FrameTime;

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

        /// <summary>Runs the player loop for a number of unscaled game seconds.</summary>
        protected static void Run(float seconds)
        {
            for (float t = 0; t < seconds; t += Frame) Step();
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
