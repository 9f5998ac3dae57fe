/*
 * Reports to stdout what a viewer would see: each scene load as it happens, and on each Print call
 * the on-screen texts that differ from what was last written, followed by one line of game state.
 * It reads the engine's private object list by reflection, skips destroyed objects, and walks only
 * root objects that are active in the hierarchy. Print keeps the last text written for each
 * component, so repeated calls emit only changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TextFx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// What the headset would show, as stdout lines: "[scene] NAME" after each load, and once a
    /// second the texts that changed ("[text] OBJECT = "VALUE"") and a "[hud]" line of the game's state.
    /// </summary>
    public class Screen
    {
        /// <summary>
        /// Objects relies on Engine having a non-public static field named _objects that holds a
        /// List&lt;GameObject&gt;; otherwise GetValue or the cast fails.
        /// </summary>
        static readonly FieldInfo _objects = typeof(Engine).GetField("_objects", BindingFlags.NonPublic | BindingFlags.Static);
        /// <summary>
        /// A component never printed counts as "", so a text that starts out empty is not printed.
        /// </summary>
        readonly Dictionary<Component, string> _texts = new Dictionary<Component, string>();

        /// <summary>Every GameObject the engine holds (scene objects and prefab assets, the destroyed ones left out).</summary>
        public static List<GameObject> Objects() => ((List<GameObject>)_objects.GetValue(null)).Where(g => g).ToList();

        /// <summary>The components T of the active scene objects, in hierarchy order.</summary>
        public static IEnumerable<T> Active<T>() =>
            Objects().Where(g => g.transform.parent == null && g.activeInHierarchy).SelectMany(g => g.GetComponentsInChildren<T>());

        public Screen()
        {
            // The handler is registered when the Screen is built, so only loads after that are
            // logged; Program builds it before Start loads the first scene.
            SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("[scene] " + scene.name);
        }

        public void Print(int seconds)
        {
            foreach (var c in Active<Component>())
            {
                // Text and TextFxNative count only while active and enabled; a TextMesh counts
                // whenever its object is found.
                string text = c is Text t && t.isActiveAndEnabled ? t.text : c is TextMesh m ? m.text
                    : c is TextFxNative f && f.isActiveAndEnabled ? f.Text : null;
                if (text == null || text == (_texts.TryGetValue(c, out var last) ? last : "")) continue;
                _texts[c] = text;
                // Backslashes are escaped first so the backslashes added for quotes and newlines
                // are not doubled: say "hi" plus a newline prints as say \"hi\"\n.
                Console.WriteLine("[text] " + c.name + " = \"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") + "\"");
            }
            Console.WriteLine(Hud(seconds));
        }

        public static string Hud(int seconds)
        {
            // A timeScale of 0.5 prints as 0.5, and 1 prints as 1.
            var s = "[hud] t=" + seconds + " scene=" + SceneManager.GetActiveScene().name + " timeScale=" + Time.timeScale.ToString("0.###");
            var waves = WaveManager.Instance;
            if (waves != null)
                s += " wave=" + waves.CurrentWave + " status=" + waves.CurrentWaveStatus + " timeLeft=" + waves.WaveTimeLeft.ToString("0.0")
                    + " score=" + waves.TotalScoreTime.ToString("0.0");
            var player = PhysicsPlayer.Instance;
            if (player != null)
            {
                s += " health=" + player.Health.ToString("0") + "/" + player.MaxHealth + " fuel=" + player.JetpackTimeRemaining.ToString("0.0")
                    + "/" + player.MaxJetpackTime.ToString("0.0") + " jetpack=" + (player.JetpackActive ? "on" : "off");
                var weapon = player.ActiveWeapon;
                // The default weapon gets no ammo field.
                if (weapon != null) s += " weapon=" + weapon.WeaponType + (weapon.WeaponType == Google2u.GSWeapons.rowIds.Default ? "" : " ammo=" + weapon.CurrentAvailableTime.ToString("0.0"));
            }
            if (EnemySpawn.Instance != null) s += " enemies=" + EnemySpawn.Instance.ActiveEnemies.Count;
            if (BombSpawner.Instance != null) s += " bombs=" + BombSpawner.Instance.ActiveBombsRemaining + " defused=" + BombSpawner.Instance.DefusedBombs;
            // Stability is printed only when both the WaveManager and the CraterManager exist.
            if (waves != null && CraterManager.Instance != null) s += " stability=" + waves.PlanetStabilityLeft.ToString("0.0");
            if (PerkManager.Instance != null) s += " perks=" + string.Join(",", PerkManager.Instance.ActivePerks.Select(p => p.GetType().Name));
            if (MenuManager.Instance != null)
                s += " screens=" + string.Join(",", Active<IMenuScreen>().Where(m => m.IsVisible).Select(m => m.GetType().Name));
            if (player != null) s += " player=" + Format(player.transform.position);
            return s;
        }

        /// <summary>
        /// One decimal per axis; the invariant culture set in Program keeps the decimal point
        /// distinct from the commas, as in 0.0,82.0,0.0.
        /// </summary>
        static string Format(Vector3 v) => v.x.ToString("0.0") + "," + v.y.ToString("0.0") + "," + v.z.ToString("0.0");
    }
}
