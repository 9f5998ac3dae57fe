/*
 * Front-end tests that load the menu, tutorial, credits and gameplay scenes through the GameTest
 * base. Each fact issues Cmd calls that name a scene object, steps time on, then looks objects up
 * by name with Find or Any and asserts on the scene, text, sounds, colours and layout. The
 * firstRunComplete pref changes which menu buttons appear, and J02 sets it before reloading the
 * menu.
 */
using System.Linq;
using Host;
using SmartLocalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class FrontEndTests : GameTest
    {
        /// <summary>
        /// The name is read fresh on each use, so it reflects any load started by an earlier step.
        /// </summary>
        static string Scene => SceneManager.GetActiveScene().name;

        [Fact]
        public void J01_menu_buttons_and_back_to_menu_load_the_named_scenes()
        {
            Load("Menu");
            Cmd("ui", "TutorialButton");
            RunUntil(() => Scene == "Tutorial", 1, "the tutorial load");
            RunUntil(() => IntroManager.Instance.IntroDone, 5, "the intro");
            Cmd("app");
            var pause = Any<CanvasGroup>("PauseMenuContent");
            RunUntil(() => pause.gameObject.activeInHierarchy && pause.interactable, 3, "the pause screen");
            bool? interactableAtRequest = null;
            // The handler records whether the pause screen still took input at the moment loading
            // was requested; the assert expects false.
            LoadingManager.Instance.LoadingRequested += () => interactableAtRequest = pause.interactable;
            Cmd("ui", "BackToMenuButton");
            // One Step is enough for the scene change to complete.
            Step();
            Assert.False(interactableAtRequest);
            Assert.Equal("Menu", Scene);
            Assert.NotNull(Find("MainMenuCanvas"));
            Cmd("ui", "CreditsButton");
            Step();
            Assert.Equal("Credits", Scene);
            Assert.Equal(1f, Time.timeScale); // the pause's frozen time does not carry over
        }

        [Fact]
        public void J02_first_run_shows_only_the_tutorial_as_start_game_and_buttons_sound()
        {
            Load("Menu");
            // Without the firstRunComplete pref there is no start button, and the tutorial button
            // takes its label.
            Assert.Null(Find("StartButton"));
            var tutorial = Find("TutorialButton");
            Assert.Equal("Start Game", Find<Text>("TutorialButtonText").text);
            Assert.Equal(new Vector3(0, 60, 0), tutorial.transform.localPosition);

            Cmd("point", "TutorialButton");
            Assert.True(Playing("MenuHoverEnter"));
            Cmd("point", "CreditsButton"); // leaves the tutorial button
            Assert.True(Playing("MenuHoverExit"));
            Cmd("ui", "PlanetColorButton");
            var voice = Find<AudioSource>("PlanetColorButton");
            Assert.True(voice.isPlaying);
            Assert.StartsWith("MenuVoice", voice.clip.name);

            PlayerPrefs.SetInt("firstRunComplete", 1);
            LoadingManager.Instance.LoadScene(THScenes.Menu);
            // Two frames let the reloaded menu set itself up before its buttons are read.
            Run(2 * Frame);
            Assert.NotNull(Find("StartButton"));
            // Once a first run is complete, the tutorial button goes back to its own label.
            Assert.Equal("Tutorial", Find<Text>("TutorialButtonText").text);
            Cmd("ui", "StartButton");
            Assert.True(Playing("MenuClick"));
        }

        [Fact]
        public void J03_the_rock_breaks_on_the_21st_tap_and_the_planet_changes_colour()
        {
            Load("Menu");
            var planet = Find<MeshRenderer>("Planet").sharedMaterial;
            // The private _fogmapSetups list is read by name, and its planet colours form the set
            // of allowed presets.
            var presets = ((System.Collections.Generic.List<MaterialSettings.FogmapSetup>)Build.Get(MaterialSettings.Instance, "_fogmapSetups")).Select(s => s.PlanetColor).ToList();
            Cmd("ui", "PlanetColorButton");
            var first = planet.color;
            Assert.Contains(first, presets);
            Cmd("ui", "PlanetColorButton");
            Assert.Contains(planet.color, presets);
            // Two presses must give two different presets.
            Assert.NotEqual(first, planet.color);
            var rock = Find("Rock");
            var dust = Find<ParticleSystem>("Dust");
            // Twenty taps leave the rock standing with dust playing; the twenty-first breaks it.
            for (int i = 0; i < 20; i++) Cmd("ui", "Rock");
            Assert.True(rock.activeSelf);
            Assert.True(dust.IsAlive());
            Cmd("ui", "Rock");
            Assert.False(rock.activeSelf);
            // The effect is matched by name prefix, since Unity adds a suffix to the names of
            // instantiated copies.
            Assert.Contains(Host.Screen.Objects(), g => g.activeInHierarchy && g.name.StartsWith("FXEnvironmentDestructionMenu"));
        }

        [Fact]
        public void J04_a_device_volume_change_shows_the_overlay_for_a_while() // the device through the Android stand-in
        {
            Load("Menu");
            var group = Any<CanvasGroup>("VolumeParent");
            Run(0.5f);
            Assert.False(group.gameObject.activeSelf);
            // Toggling between 7 and 8 makes sure the value changes, whatever it was before.
            AndroidDevice.MusicVolume = AndroidDevice.MusicVolume == 7 ? 8 : 7;
            Run(0.5f);
            Assert.True(group.gameObject.activeSelf);
            Assert.Equal(AndroidDevice.MusicVolume, Find<Slider>("VolumeBar").value);
            Assert.True(group.alpha > 0.9f);
            Run(2.5f);
            // About 3 s after the change, the overlay has faded out.
            Assert.True(group.alpha < 0.01f);
        }

        [Fact]
        public void J05_menu_labels_and_every_perk_button_text_come_from_the_language_file()
        {
            Load("Menu");
            Assert.Equal("Credits", Find<Text>("CreditsButtonText").text);
            LoadingManager.Instance.LoadScene(THScenes.MASTERscene);
            Run(2 * Frame);
            var button = Any<PerkButton>("PerkButton1");
            var perks = Resources.LoadAll<PerkBase>("Perks");
            Assert.Equal(18, perks.Length);
            // The search includes inactive children, so labels hidden on the button are still
            // found.
            string Label(string name) => button.GetComponentsInChildren<Text>(true).First(t => t.name == name).text;
            var shown = perks.Select(perk =>
            {
                button.SetPerk(perk);
                return (name: Label("PerkName"), description: Label("Description"));
            }).ToList();
            Assert.All(shown, t => Assert.False(string.IsNullOrEmpty(t.name) || string.IsNullOrEmpty(t.description)));
            // All 18 descriptions must differ, so no two perks show the same text.
            Assert.Equal(18, shown.Select(t => t.description).Distinct().Count());
            Assert.Contains(("Bigger Tank", "Your jetpack holds more fuel."), shown);
        }
    }
}
