using System;
using System.Linq;
using System.Threading;
using Host;
using SmartLocalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>Helpers of the TA test files: input as the start's input file gives it, and what the screen holds.</summary>
    internal static class Ta
    {
        static readonly InputScript _input = new InputScript(null);

        /// <summary>An input-file command, e.g. Cmd("ui", "StartButton").</summary>
        public static void Cmd(params string[] words) => _input.Run(words);

        public static GameObject Find(string name) => Host.Screen.Objects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);

        public static T Find<T>(string name) where T : Component => Find(name)?.GetComponent<T>();

        /// <summary>The component of the first object of that name, active or not.</summary>
        public static T Any<T>(string name) where T : Component => Host.Screen.Objects().Where(g => g.name == name).Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);

        public static string Scene => SceneManager.GetActiveScene().name;

        /// <summary>
        /// Runs frames until the condition holds, with real time for the pathfinding thread between them (game
        /// frames run much faster than real ones); fails after 3 real seconds.
        /// </summary>
        public static void WaitForWorker(Func<bool> condition, string what)
        {
            var end = DateTime.UtcNow.AddSeconds(3);
            while (!condition() && DateTime.UtcNow < end)
            {
                Engine.Step(Host.Program.FrameTime);
                Thread.Sleep(2);
            }
            Assert.True(condition(), what + " did not come from the pathfinding thread");
        }

        /// <summary>Whether a sound effect of that clip is playing.</summary>
        public static bool Playing(string clip) => Host.Screen.Objects().Any(g => g.activeInHierarchy && g.GetComponent<AudioSource>() is AudioSource s && s.isPlaying && s.clip != null && s.clip.name == clip);
    }

    public class FrontEndTests : GameTest
    {
        [Fact]
        public void J01_menu_buttons_and_back_to_menu_load_the_named_scenes()
        {
            Load("Menu");
            Ta.Cmd("ui", "TutorialButton");
            RunUntil(() => Ta.Scene == "Tutorial", 1, "the tutorial load");
            RunUntil(() => IntroManager.Instance.IntroDone, 5, "the intro");
            Ta.Cmd("app");
            var pause = Ta.Any<CanvasGroup>("PauseMenuContent");
            RunUntil(() => pause.gameObject.activeInHierarchy && pause.interactable, 3, "the pause screen");
            bool? interactableAtRequest = null;
            LoadingManager.Instance.LoadingRequested += () => interactableAtRequest = pause.interactable;
            Ta.Cmd("ui", "BackToMenuButton");
            Step();
            Assert.False(interactableAtRequest);
            Assert.Equal("Menu", Ta.Scene);
            Assert.NotNull(Ta.Find("MainMenuCanvas"));
            Ta.Cmd("ui", "CreditsButton");
            Step();
            Assert.Equal("Credits", Ta.Scene);
            Assert.Equal(1f, Time.timeScale); // the pause's frozen time does not carry over
        }

        [Fact]
        public void J02_first_run_shows_only_the_tutorial_as_start_game_and_buttons_sound()
        {
            Load("Menu");
            Assert.Null(Ta.Find("StartButton"));
            var tutorial = Ta.Find("TutorialButton");
            Assert.Equal("Start Game", Ta.Find<Text>("TutorialButtonText").text);
            Assert.Equal(new Vector3(0, 60, 0), tutorial.transform.localPosition);

            Ta.Cmd("point", "TutorialButton");
            Assert.True(Ta.Playing("MenuHoverEnter"));
            Ta.Cmd("point", "CreditsButton"); // leaves the tutorial button
            Assert.True(Ta.Playing("MenuHoverExit"));
            Ta.Cmd("ui", "PlanetColorButton");
            var voice = Ta.Find<AudioSource>("PlanetColorButton");
            Assert.True(voice.isPlaying);
            Assert.StartsWith("MenuVoice", voice.clip.name);

            PlayerPrefs.SetInt("firstRunComplete", 1);
            LoadingManager.Instance.LoadScene(THScenes.Menu);
            Run(2 * Frame);
            Assert.NotNull(Ta.Find("StartButton"));
            Assert.Equal("Tutorial", Ta.Find<Text>("TutorialButtonText").text);
            Ta.Cmd("ui", "StartButton");
            Assert.True(Ta.Playing("MenuClick"));
        }

        [Fact]
        public void J03_the_rock_breaks_on_the_21st_tap_and_the_planet_changes_colour()
        {
            Load("Menu");
            var planet = Ta.Find<MeshRenderer>("Planet").sharedMaterial;
            var presets = ((System.Collections.Generic.List<MaterialSettings.FogmapSetup>)Build.Get(MaterialSettings.Instance, "_fogmapSetups")).Select(s => s.PlanetColor).ToList();
            Ta.Cmd("ui", "PlanetColorButton");
            var first = planet.color;
            Assert.Contains(first, presets);
            Ta.Cmd("ui", "PlanetColorButton");
            Assert.Contains(planet.color, presets);
            Assert.NotEqual(first, planet.color);
            var rock = Ta.Find("Rock");
            var dust = Ta.Find<ParticleSystem>("Dust");
            for (int i = 0; i < 20; i++) Ta.Cmd("ui", "Rock");
            Assert.True(rock.activeSelf);
            Assert.True(dust.IsAlive());
            Ta.Cmd("ui", "Rock");
            Assert.False(rock.activeSelf);
            Assert.Contains(Host.Screen.Objects(), g => g.activeInHierarchy && g.name.StartsWith("FXEnvironmentDestructionMenu"));
        }

        [Fact]
        public void J04_a_device_volume_change_shows_the_overlay_for_a_while() // the device through the Android stand-in
        {
            Load("Menu");
            var group = Ta.Any<CanvasGroup>("VolumeParent");
            Run(0.5f);
            Assert.False(group.gameObject.activeSelf);
            AndroidDevice.MusicVolume = AndroidDevice.MusicVolume == 7 ? 8 : 7;
            Run(0.5f);
            Assert.True(group.gameObject.activeSelf);
            Assert.Equal(AndroidDevice.MusicVolume, Ta.Find<Slider>("VolumeBar").value);
            Assert.True(group.alpha > 0.9f);
            Run(2.5f);
            Assert.True(group.alpha < 0.01f);
        }

        [Fact]
        public void J05_menu_labels_and_every_perk_button_text_come_from_the_language_file()
        {
            Load("Menu");
            Assert.Equal("Credits", Ta.Find<Text>("CreditsButtonText").text);
            LoadingManager.Instance.LoadScene(THScenes.MASTERscene);
            Run(2 * Frame);
            var button = Ta.Any<PerkButton>("PerkButton1");
            var perks = Resources.LoadAll<PerkBase>("Perks");
            Assert.Equal(18, perks.Length);
            string Label(string name) => button.GetComponentsInChildren<Text>(true).First(t => t.name == name).text;
            var shown = perks.Select(perk =>
            {
                button.SetPerk(perk);
                return (name: Label("PerkName"), description: Label("Description"));
            }).ToList();
            Assert.All(shown, t => Assert.False(string.IsNullOrEmpty(t.name) || string.IsNullOrEmpty(t.description)));
            Assert.Equal(18, shown.Select(t => t.description).Distinct().Count());
            Assert.Contains(("Bigger Tank", "Your jetpack holds more fuel."), shown);
        }
    }
}
