using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Host.Build;

namespace Host
{
    /// <summary>
    /// The Tutorial scene: World plus the TutorialManager with its waypoints in order along a great circle
    /// from the player's start, their dialogs, the intro and outro cut-scenes, the countdown and the end screen.
    /// Names for the input: the waypoints MovementWaypoint, JetpackWaypoint, JumppadWaypoint, LavaCraterWaypoint,
    /// EnemySpawnWaypoint, BombDefusalWaypoint, DialogBeforeReachWaypoint, EndCutsceneWaypoint (steer to them); Lava
    /// (a lava crater beside the way); EndMenuButton and EndContinueButton (end screen); ContinueButton and BackToMenuButton
    /// (pause, on app). Dialogs close on click.
    /// </summary>
    public static class TutorialScene
    {
        public static void Build()
        {
            var w = World.Build();
            var manager = Go<TutorialManager>("TutorialManager");
            var dialogs = Go("Dialogs", w.CameraRig.transform).transform;
            dialogs.localPosition = new Vector3(0, 20, 120);
            Dialog Say(string name, string text, Dialog.DialogCloseType close = Dialog.DialogCloseType.Click)
            {
                var dialog = Go<Dialog>(name, dialogs);
                dialog.gameObject.AddComponent<Text>().text = text;
                dialog.CloseType = close;
                dialog.gameObject.SetActive(false);
                return dialog;
            }
            T Waypoint<T>(string name, float angle, string text, Dialog.DialogCloseType close = Dialog.DialogCloseType.Click) where T : TutorialWaypoint
            {
                var waypoint = Go<T>(name + "Waypoint");
                waypoint.transform.position = Surface(angle);
                waypoint.gameObject.Trigger(6);
                waypoint.gameObject.layer = Assets.NoCollisionLayer;
                return waypoint.Set("_dialog", Say(name + "Dialog", text, close));
            }

            var welcome = Say("WelcomeDialog", "Welcome to the planet, soldier! Click to continue.");
            ((UnityEngine.Events.UnityEvent)Get(welcome, "_onClosed")).AddListener(manager.IntroWelcomeDialogClosed);

            var enemies = Waypoint<EnemySpawnTutorialWaypoint>("EnemySpawn", 125, "Enemies! Your gun fires by itself while you stand on the ground. Click to continue.");
            Transform SpawnPoint(string name, float angle, float side)
            {
                var point = Go(name, enemies.transform).transform;
                point.position = Surface(angle, side);
                return point;
            }
            enemies.Set("_enemyPrefabA", Assets.EnemyPrefabs[1]).Set("_enemyPrefabB", Assets.EnemyPrefabs[0])
                .Set("_enemySpawnPointsA", new[] { SpawnPoint("SpawnPointA1", 140, 8), SpawnPoint("SpawnPointA2", 140, -8) })
                .Set("_enemySpawnPointsB", new[] { SpawnPoint("SpawnPointB1", 145, 0) })
                .Set("_afterEnemiesDialog", Say("AfterEnemiesDialog", "Well done! Pick up the health your last foe left. Click to continue."));

            var bomb = Waypoint<BombDefusalTutorialWaypoint>("BombDefusal", 150, "A bomb is coming! Stand beside it until it is defused. Click to continue.");
            var drop = Go("BombSpawnPoint", bomb.transform).transform;
            drop.position = Surface(150) * 2;
            var landing = Go("BombLandingPoint", bomb.transform).transform;
            landing.position = Surface(160);
            bomb.Set("_bombPrefab", Assets.Bomb).Set("_bombSpawnPoint", drop).Set("_bombLandingPoint", landing);

            Go("Lava", null, "Craters").Trigger(8).transform.position = Surface(105, 25);

            var waypoints = new List<TutorialWaypoint>
            {
                Waypoint<MovementTutorialWaypoint>("Movement", 0, "Touch the touchpad to walk. Leave the marker.", Dialog.DialogCloseType.Code),
                Waypoint<JetpackTutorialWaypoint>("Jetpack", 20, "Click to start your jetpack, then reach the next marker within 10 seconds.", Dialog.DialogCloseType.Code)
                    .Set("_failDialog", Say("JetpackFailDialog", "Too slow! Click to try again.", Dialog.DialogCloseType.Code)),
                Waypoint<JumppadTutorialWaypoint>("Jumppad", 70, "Jump pads throw you far across the planet.", Dialog.DialogCloseType.Code),
                Waypoint<LavaCraterTutorialWaypoint>("LavaCrater", 95, "Craters are full of lava. Your jetpack starts by itself above them. Click to continue.")
                    .Set("_failDialog", Say("LavaFailDialog", "You fell into the lava! Click to continue.")),
                enemies,
                bomb,
                Waypoint<DialogBeforeReachTutorialWaypoint>("DialogBeforeReach", 185, "Walk to the last marker.", Dialog.DialogCloseType.Code),
                Waypoint<EndCustsceneWaypoint>("EndCutscene", 210, "Your ship is here to pick you up. Click to beam up."),
            };

            // The cut-scenes: their clips call TutorialAnimationEvents; the intro shows the welcome dialog when the ship
            // has arrived and waits there (speed 0) until it is closed; the outro waits at OutroTrigger for the last dialog.
            Animator Cutscene(string name, params (float time, string method, object arg)[] events)
            {
                var animator = Go<Animator>(name);
                animator.gameObject.AddComponent<TutorialAnimationEvents>();
                animator.gameObject.AddComponent<AnimationActivation>();
                var engine = animator.gameObject.AddComponent<AudioSource>(); // the ship's engine, started by the clip
                engine.playOnAwake = false;
                engine.clip = Assets.Clip(name + "Engine", 3);
                animator.gameObject.AddComponent<PlayAudioSourceAnimEvent>().Set("_audio", engine);
                animator.TriggerClips["Start"] = new AnimatorClip { Length = 6, Events = new List<(float, string, object)>(events) };
                animator.TriggerClips["Start"].Events.Insert(0, (0.1f, "Play", null));
                return animator;
            }
            manager.Set("_waypoints", waypoints)
                .Set("_introCutscene", Cutscene("IntroCutscene", (3, "IntroSpaceshipArrived", null), (3, "Activate", welcome.gameObject)))
                .Set("_outroCutscene", Cutscene("OutroCutscene", (2, "OutroTrigger", null), (4, "BeamOutPlayer", null)));

            w.WaveTimers(); // the bomb lesson's time (BombDefusalTutorialWaypoint.BombTimeLeft)
            var countdown = Go<TutorialCountdownDisplay>("TutorialCountdown");
            var graphics = Go("CountdownGraphics", countdown.transform);
            countdown.Set("_graphicsObject", graphics).Set("_textMesh", Go<TextMesh>("Countdown", graphics.transform))
                .Set("_shadowTextMesh", Go<TextMesh>("CountdownShadow", graphics.transform));

            // The menu screens, their buttons with MenuButtonSounds: the end screen, and pause (as in the game scene; a menu
            // panel switches the music to the pause mood, which reads PauseManager, and pausing waits for the IntroManager).
            var (end, content) = w.Panel<TutorialEndScreen>("TutorialEndScreen");
            end.Set("_menuButton", World.Btn("EndMenuButton", content, null, "Menu", sounds: true))
                .Set("_continueButton", World.Btn("EndContinueButton", content, null, "Start Game", sounds: true));
            Go<IntroManager>("IntroManager");
            w.PauseMenu("Continue", "Menu", sounds: true);
        }

        /// <summary>The surface point at that angle (degrees) along the great circle from the top toward +z, and side degrees off it.</summary>
        static Vector3 Surface(float angle, float side = 0) =>
            Quaternion.AngleAxis(angle, Vector3.right) * Quaternion.AngleAxis(side, Vector3.forward) * new Vector3(0, World.PlanetRadius, 0);
    }

    /// <summary>Stands in for a cut-scene's activation curve: an animation event that shows an object.</summary>
    public class AnimationActivation : MonoBehaviour
    {
        public void Activate(GameObject target) => target.SetActive(true);
    }
}
