using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    /// <summary>
    /// The start, as the Unity player: layers, assets, scenes, then 60 frames per game second.
    /// dotnet run --project host -- [--scene NAME] [--seconds N] [--input FILE] [--prefs FILE] [--seed N]
    /// </summary>
    public static class Program
    {
        public const float FrameTime = 1f / 60;

        public static int Main(string[] args)
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            string scene = "Menu", input = null, prefs = null;
            float seconds = 60;
            int seed = 1;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--scene": scene = args[i + 1]; break;
                    case "--seconds": seconds = float.Parse(args[i + 1]); break;
                    case "--input": input = args[i + 1]; break;
                    case "--prefs": prefs = args[i + 1]; break;
                    case "--seed": seed = int.Parse(args[i + 1]); break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            }

            var screen = new Screen();
            Start(scene, seed, prefs);
            var script = new InputScript(input);
            int frames = (int)Math.Round(seconds * 60);
            // A command acts at the end of the first frame that reaches its time (after that frame's Start
            // messages, where Unity's event system acts), so the controller state it sets is read by the next frame.
            for (int frame = 1; frame <= frames && !script.Quit; frame++)
            {
                Engine.Step(FrameTime);
                script.Apply(frame * FrameTime);
                if (frame % 60 == 0) screen.Print(frame / 60);
            }
            PlayerPrefs.Save();
            Engine.Reset(); // destroys UnityUpdateHelper, which stops the pathfinding thread
            return 0;
        }

        /// <summary>
        /// Everything before the first frame: the layer table, the random seed, the prefs file, the
        /// assets, the scene builders and the start scene (loaded by an empty frame of no time).
        /// </summary>
        public static void Start(string scene, int seed = 1, string prefs = null)
        {
            LayerMask.SetLayers(Enum.GetValues(typeof(THLayers)).Cast<THLayers>().ToDictionary(l => l.ToString(), l => (int)l));
            UnityEngine.Random.InitState(seed);
            PlayerPrefs.Open(prefs);
            Assets.RegisterAll();
            SceneManager.RegisterScene("Menu", MenuScene.Build);
            SceneManager.RegisterScene("Credits", CreditsScene.Build);
            SceneManager.RegisterScene("MASTERscene", MasterScene.Build);
            SceneManager.RegisterScene("Tutorial", TutorialScene.Build);
            SceneManager.LoadScene(scene);
            Engine.Step(0);
        }
    }
}
