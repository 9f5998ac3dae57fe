using SmartLocalization.Editor;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using static Host.Build;

namespace Host
{
    /// <summary>
    /// The Menu scene: the main menu buttons, the easter eggs, the volume overlay and
    /// the planet, plus what every scene holds (Common).
    /// </summary>
    public static class MenuScene
    {
        public static void Build()
        {
            Common(new Vector3(0, 0, -235));
            // The main-menu mood, as the scene sets it when it loads (a first AudioManager starts in it).
            if (AudioManager.Instance != null) AudioManager.Instance.SetMainMenu(true);
            World.MakePlanet().AddComponent<SphereCollider>().radius = 1;

            var canvas = Go<Canvas>("MainMenuCanvas").transform;
            var start = MenuButton("StartButton", canvas, LoadScene.SceneType.Ingame, "Menu.Button.StartGame", 60);
            var tutorial = MenuButton("TutorialButton", canvas, LoadScene.SceneType.Tutorial, "Menu.Button.Tutorial", 0);
            MenuButton("CreditsButton", canvas, LoadScene.SceneType.Credits, "Menu.Button.Credits", -60);
            canvas.gameObject.AddComponent<MainMenuButtons>().Set("_startGame", start).Set("_tutorial", tutorial);

            // Easter eggs: a rock that breaks on the 21st tap, a button that recolours the planet with a random voice.
            var rock = Go<DestroyableObject>("Rock");
            rock.transform.position = new Vector3(30, 40, -65); // on the planet, facing the camera
            rock.gameObject.AddComponent<MeshFilter>().sharedMesh = new Mesh();
            rock.gameObject.AddComponent<MeshRenderer>();
            var dust = Go<ParticleSystem>("Dust", rock.transform);
            var main = dust.main;
            main.loop = false;
            main.playOnAwake = false;
            rock.Set("_dustParticles", dust).Set("_destructible", true);

            var egg = Go<SwitchPlanetColorEasterEgg>("PlanetColorButton", canvas);
            var eggButton = egg.gameObject.AddComponent<Button>();
            var voice = egg.gameObject.AddComponent<AudioSource>();
            voice.playOnAwake = false;
            var random = egg.gameObject.AddComponent<PlayRandomSoundOnClick>().Set("_audioSource", voice)
                .Set("_audio", new[] { AudioClip.Create("MenuVoice1", 1.5f), AudioClip.Create("MenuVoice2", 2f), AudioClip.Create("MenuVoice3", 1f) });
            eggButton.onClick.AddListener(egg.Clicked);
            eggButton.onClick.AddListener(random.OnClicked);

            // The device volume overlay: hidden until the music volume changes.
            var volume = Go<SystemVolumeVisualizer>("VolumeOverlay", canvas);
            var group = Go<CanvasGroup>("VolumeParent", volume.transform);
            volume.Set("_volumeParent", group).Set("_volumeBar", Go<Slider>("VolumeBar", group.transform));
        }

        /// <summary>A main menu button: a LoadScene wired to its click, hover/click sounds and a localized label.</summary>
        static Button MenuButton(string name, Transform canvas, LoadScene.SceneType scene, string key, float y)
        {
            var button = Go<Button>(name, canvas);
            var rect = button.gameObject.AddComponent<RectTransform>();
            rect.localPosition = new Vector3(0, y, 0);
            button.gameObject.AddComponent<Image>();
            button.gameObject.AddComponent<MenuButtonSounds>();
            button.onClick.AddListener(button.gameObject.AddComponent<LoadScene>().Set("_sceneType", scene).Load);
            var label = Go<Text>(name + "Text", button.transform);
            label.gameObject.AddComponent<RectTransform>();
            label.gameObject.AddComponent<LocalizedText>().localizedKey = key;
            return button;
        }

        /// <summary>
        /// What every scene holds: the LoadingManager, the AudioManager (both survive loads; a later copy
        /// removes itself) and the main camera at the given position, looking at the planet's centre.
        /// </summary>
        public static Camera Common(Vector3 cameraPosition)
        {
            Go<LoadingManager>("LoadingManager");

            var audio = Go<AudioManager>("AudioManager");
            var moods = new[] { "NormalGameplay", "Battle", "IntenseBattle", "BossBattle", "CalmAtmo", "MainMenu", "Tutorial" };
            foreach (var mood in moods) audio.Set("_" + char.ToLower(mood[0]) + mood.Substring(1), new AudioMixerSnapshot { name = mood });
            var music = new AudioSource[moods.Length];
            for (int i = 0; i < moods.Length; i++)
            {
                music[i] = Go<AudioSource>("Music" + moods[i], audio.transform);
                music[i].clip = AudioClip.Create("Music" + moods[i], 120);
                music[i].loop = true;
                music[i].playOnAwake = false;
            }
            audio.Set("_effectPrefab", Assets.AudioEffect).Set("_audioMixer", new AudioMixer { name = "Master" })
                .Set("_pausePitches", new[] { "PitchMusic", "PitchEffects" }).Set("_syncAudioSources", music)
                .Set("_fadeCurve", new AnimationCurve(new Keyframe(0, 0, 1, 1), new Keyframe(1, 1, 1, 1)));

            var camera = Go<Camera>("Main Camera");
            camera.transform.position = cameraPosition;
            camera.transform.LookAt(Vector3.zero);
            Camera.main = camera;
            return camera;
        }
    }
}
