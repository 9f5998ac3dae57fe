using System.Reflection;
using Google2u;
using RALVONO.Pickup;
using RALVONO.Weapons;
using THUtils.Scripts;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Host.Build;

namespace Host
{
    /// <summary>
    /// What the gameplay scenes (MASTERscene and Tutorial) share. World.Build() makes, in this order (the order of
    /// their Awake): LoadingManager, AudioManager and the main camera (MenuScene.Common), OnNextUpdateRuntime, the
    /// planet "Planet" (PlanetMarker, CraterManager, icosphere mesh and MeshCollider on layer Ground, radius 82, with
    /// the pathfinding grid baked from its mesh), the player "Player" (PhysicsPlayer on layer Player, the Player
    /// model, weapon holder, PickupCollector, range indicators, drone shield, particles), the drone "PlayerDrone",
    /// the camera rig "CameraRig" (CameraAbovePlayer) > "CameraParent" > "Main Camera" (with CameraCanvas), the
    /// BombMarkerCanvas and BombFlyThroughPoint under the rig, one GameObject per manager (EnemySpawn, BombSpawner,
    /// MineSpawner, ParticleManager, PerkManager, AcidBurnEffect, SkyboxMaterialHelper, PlayerFootstepManager), the
    /// menu canvas "MenuCanvas" (MenuManager; put MenuScreens under World.Menu), "UiCursor" and the HUD "Hud" under
    /// the rig (JetpackBar, HealthBar, AmmoBar). The returned World holds what the scene builders wire further.
    /// </summary>
    public class World
    {
        public const float PlanetRadius = 82;

        public GameObject Planet;
        public CameraAbovePlayer CameraRig;
        /// <summary>The main camera's parent (WaveManager zooms it out for the end screens).</summary>
        public Transform CameraParent;
        public Transform Menu, Hud;

        /// <summary>Builds the shared part of a gameplay scene with the player standing at playerPosition (on the surface; default the top).</summary>
        public static World Build(Vector3? playerPosition = null)
        {
            var w = new World();
            var camera = MenuScene.Common(new Vector3(0, 235, 0));
            Go<OnNextUpdateRuntime>("OnNextUpdateRuntime");

            // The planet: a unit icosphere scaled to the radius; the grid is baked from the same mesh.
            w.Planet = MakePlanet();
            w.Planet.AddComponent<MeshCollider>().sharedMesh = Assets.Planet;
            w.Planet.AddComponent<CraterManager>();
            // Lava fountains at the craters; the plume hurts and pushes back what touches it.
            var lava = Assets.Fx(Go("LavaFountain"), 2).gameObject;
            lava.AddComponent<LavaParticle>().Set("_waitDuration", new AdvancedInspector.RangeFloat(1, 3));
            lava.Trigger(14); // the plume: from 12 below the surface to just above it
            lava.AddComponent<DamageStatic>();
            Assets.Rend(Go("PlanetSurface", w.Planet.transform));
            PathFindingManager.Instance.Set("_mesh", Assets.Planet);
            typeof(PathFindingManager).GetMethod("BakeNodeGrid", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(PathFindingManager.Instance, null);

            var player = MakePlayer(playerPosition ?? new Vector3(0, PlanetRadius, 0));
            var pt = player.transform;

            var drone = Go<PlayerDrone>("PlayerDrone");
            Assets.Rend(Go<LookAtPlayer>("Model", drone.transform).gameObject); // the drone's face turns to the player
            var beam = Go("DefuseBeam", drone.transform);
            var extra = Go("AdditionalDefusalParticle", beam.transform);
            extra.SetActive(false);
            drone.Set("_defuseBeam", beam.transform).Set("_additionalDefusalParticle", extra).Set("_gunParent", Go("GunParent", drone.transform).transform);

            w.CameraRig = Go<CameraAbovePlayer>("CameraRig"); // placed by its Start (children made at the origin, as Build.Go keeps world positions)
            w.CameraParent = Go("CameraParent", w.CameraRig.transform).transform;
            camera.transform.SetParent(w.CameraParent, false);
            camera.transform.localRotation = Quaternion.identity;
            Go<CameraCanvas>("CameraCanvas", camera.transform).gameObject.AddComponent<Canvas>();
            camera.gameObject.AddComponent<MatcapShaderHelper>();
            var markers = Go<BombMarkerCanvas>("BombMarkerCanvas", w.CameraRig.transform);
            markers.gameObject.AddComponent<Canvas>();
            markers.gameObject.AddComponent<CenterOnPlanet>();
            markers.transform.localScale = Vector3.one * 0.1f;
            Go<BombFlyThroughPoint>("BombFlyThroughPoint", w.CameraRig.transform).transform.localPosition = new Vector3(0, 60, 100);

            Go<EnemySpawn>("EnemySpawn").Set("_enemyPrefabs", Assets.EnemyPrefabs).Set("_distanceToPlayerRange", new AdvancedInspector.RangeInt(10, 50));
            var spawner = Go<BombSpawner>("BombSpawner");
            var holder = New(spawner, "_bombPrefabs").Set("Name", "Bomb").Set("Prefab", Assets.Bomb);
            spawner.Set("_bombPrefabs", new[] { holder }).Set("_noBombSpawnPrefab", Assets.NoBombSpawn);
            Go<MineSpawner>("MineSpawner").Set("_minePrefab", Assets.Mine).Set("_spawnTimeRange", new AdvancedInspector.RangeFloat(1, 3));
            Go<ParticleManager>("ParticleManager");
            Go<PerkManager>("PerkManager").Set("_perkUIParent", Go("PerkUI")).Set("_debugActivatePerks", new PerkBase[0]);
            var acid = Go<AcidBurnEffect>("AcidBurnEffect");
            acid.Set("_acidBurnParticles", Assets.Ps("AcidBurn", acid.transform));
            Go<SkyboxMaterialHelper>("SkyboxMaterialHelper").Set("_skybox", Resources.Load<Material>("Skybox"));
            Go<PlayerFootstepManager>("PlayerFootstepManager").Set("_normalFootsteps", Assets.Ps("Footsteps", pt)).Set("_perkFootsteps", Assets.Ps("GlowingFootsteps", pt))
                .Set("_acidFootsteps", Assets.Ps("AcidFootsteps", pt)).Set("_bloodFootsteps", Assets.Ps("BloodFootsteps", pt));

            var menu = Go<Canvas>("MenuCanvas");
            menu.gameObject.AddComponent<MenuManager>();
            w.Menu = menu.transform;
            var cursor = Go<UiCursor>("UiCursor");
            cursor.Set("_rectileTransform", Go("Reticle", cursor.transform).transform);

            // The HUD: fuel and health bars (with icons), the ammo bar of the special weapons.
            w.Hud = Go("Hud", w.CameraRig.transform).transform;
            w.Hud.localPosition = new Vector3(0, -40, 120);
            var fuel = Bar<JetpackBar>("JetpackBar", w.Hud, out var icons).Set("_particleParrent", Go("Particles", w.Hud).transform)
                .Set("_normalIcon", Go("NormalIcon", icons)).Set("_fasterIcon", Go("FasterIcon", icons));
            icons.GetChild(1).gameObject.SetActive(false);
            player.Set("_jetpackTimeDisplay", Get(fuel, "_bar"));
            Bar<PlayerHealthDisplay>("HealthBar", w.Hud, out _);
            var ammo = Go<AmmoBar>("AmmoBar", w.Hud);
            var background = Go<SpriteRenderer>("Background", ammo.transform);
            background.sharedMaterial = Assets.Mat("AmmoBackground");
            ammo.Set("_barImage", Assets.MeshBar("Bar", ammo.transform)).Set("_backgroundImage", background)
                .Set("_weaponMesh", Assets.Rend(Go("WeaponMesh", ammo.transform)).filter);
            return w;
        }

        // The player: body (PhysicsPlayer) with the model (Player), weapon holder, drone shield, particles,
        // pickup collector, combat jetpack trigger and one range indicator per player weapon.
        static PhysicsPlayer MakePlayer(Vector3 position)
        {
            var p = Go<Rigidbody>("Player", null, "Player").gameObject;
            p.GetComponent<Rigidbody>().drag = 1; // a blast's throw dies down, so the player falls back
            var body = p.AddComponent<CapsuleCollider>();
            body.center = new Vector3(0, 1, 0);
            p.AddComponent<PlanetGravity>();
            var model = Go<Player>("PlayerModel", p.transform);
            Assets.Rend(Go<Animator>("Model", model.transform).gameObject);
            var ranges = New(model, "_rangeIndicator") as AdvancedInspector.UDictionary<GSWeapons.rowIds, GameObject>;
            foreach (var id in new[] { GSWeapons.rowIds.Default, GSWeapons.rowIds.Shotgun, GSWeapons.rowIds.Gatling, GSWeapons.rowIds.Electro, GSWeapons.rowIds.RocketLauncher })
            {
                var ring = Go("Range" + id, p.transform);
                Go("Ring", ring.transform);
                ranges.Add(id, ring);
            }
            model.Set("_berserkParticleParrent", Go("BerserkParticles", model.transform).transform);

            var shield = Go("DroneShield", p.transform).Trigger(3);
            shield.gameObject.layer = Assets.NoCollisionLayer;
            Go("PickupCollector", p.transform, "Pickup").Trigger(3).gameObject.AddComponent<PickupCollector>();
            Go("CombatJetpackTrigger", p.transform, "Player_CombatJetpack").Trigger(3).gameObject.AddComponent<CombatJetpackTrigger>();

            var t = p.transform;
            var player = p.AddComponent<PhysicsPlayer>().Set("_damageTakenSound", Assets.Clip("PlayerHurt")).Set("_acidDamageTakenSound", Assets.Clip("PlayerAcidHurt"))
                .Set("_jetpackActivate", Assets.Clip("JetpackOn")).Set("_jetpackDeactivate", Assets.Clip("JetpackOff")).Set("_jetpackActiveLoop", Assets.Clip("JetpackLoop", 2))
                .Set("_jetpackFlames", Assets.Ps("JetpackFlames", t)).Set("_weaponHolder", Go("WeaponHolder", t).transform).Set("_startWeapon", GSWeapons.rowIds.Default)
                .Set("_droneShieldVisuals", shield.transform).Set("_droneShieldCollider", shield).Set("_droneShieldHitSound", Assets.Clip("ShieldHit"))
                .Set("_jetpackOverdriveParticle", Assets.Ps("JetpackOverdrive", t)).Set("_combatJetpackParticle", Assets.Ps("CombatJetpack", t))
                .Set("_droneShieldParticles", Assets.Ps("DroneShieldParticles", t)).Set("_acidBurnParticles", Assets.Ps("AcidBurnParticles", t))
                .Set("_plantParticles", Assets.Ps("PlantParticles", t)).Set("_switchToDefaultWeapon", Assets.Clip("SwitchToDefault")).Set("_death", Assets.Clip("PlayerDeath"))
                .Set("_fallInCraterDeath", Assets.Clip("FallInCrater")).Set("_shadow", Go("Shadow", t)).Set("_afterDieAcceleration", 10f);
            t.position = position;
            t.rotation = Quaternion.FromToRotation(Vector3.up, position);
            return player;
        }

        // A DisplayBar: the bar (MeshBar), its background and the icons.
        static T Bar<T>(string name, Transform hud, out Transform icons) where T : Component
        {
            var bar = Go<T>(name, hud);
            icons = Go("Icons", bar.transform).transform;
            return bar.Set("_bar", Assets.MeshBar("Bar", bar.transform)).Set("_background", Go("Background", bar.transform).transform).Set("_iconParrent", icons);
        }

        /// <summary>
        /// The planet "Planet" as every scene has it: PlanetMarker (an internal class of the game), scaled to the radius
        /// (PlanetMarker.Radius is read once for all scenes), the icosphere mesh and a renderer with the planet material
        /// (the menu's easter egg recolours it), on layer Ground. Each scene adds its collider and the rest.
        /// </summary>
        public static GameObject MakePlanet()
        {
            var planet = Go("Planet", null, "Ground");
            planet.AddComponent(typeof(LoadScene).Assembly.GetType("PlanetMarker"));
            planet.transform.localScale = Vector3.one * PlanetRadius;
            planet.AddComponent<MeshFilter>().sharedMesh = Assets.Planet;
            planet.AddComponent<MeshRenderer>().sharedMaterial = (Material)Get(MaterialSettings.Instance, "_planetMaterial");
            return planet;
        }

        /// <summary>A menu screen under the menu canvas: the screen's component and its content (CanvasGroup, hidden by its Awake).</summary>
        public (T screen, Transform content) Panel<T>(string name) where T : Component
        {
            var screen = Go<T>(name, Menu);
            var group = Go<CanvasGroup>(name + "Content", screen.transform);
            screen.Set("_canvasGroup", group).Set("_fadeDuration", 0.3f);
            return (screen, group.transform);
        }

        /// <summary>A menu button with an image and a label (and MenuButtonSounds after the image if sounds).</summary>
        public static Button Btn(string name, Transform parent, UnityAction onClick = null, string label = null, bool sounds = false)
        {
            var button = Go<Button>(name, parent);
            button.gameObject.AddComponent<Image>();
            if (sounds) button.gameObject.AddComponent<MenuButtonSounds>();
            Go<Text>(name + "Label", button.transform).text = label ?? "";
            if (onClick != null) button.onClick.AddListener(onClick);
            return button;
        }

        /// <summary>The wave timers on the HUD: "WaveTime" (WaveTimeTextMesh, its mesh shown by "WaveTimeCopy") and "BombTime" (WaveTimeLeftBombDisplay).</summary>
        public void WaveTimers()
        {
            var time = Go<TextFx.TextFxNative>("WaveTime", Hud);
            Assets.Rend(time.gameObject);
            time.gameObject.AddComponent<WaveTimeTextMesh>().Set("_texts", new[] { time });
            Assets.Rend(Go("WaveTimeCopy", Hud)).filter.gameObject.AddComponent<WaveTimeLeftMeshCopy>();
            var bombTime = Go<TextFx.TextFxNative>("BombTime", Hud);
            Assets.Rend(bombTime.gameObject);
            bombTime.gameObject.AddComponent<WaveTimeLeftBombDisplay>().Set("_texts", new[] { bombTime });
        }

        /// <summary>
        /// The pause menu "PauseMenu" (PauseManager): its content with ContinueButton and BackToMenuButton, and the
        /// hidden ControllerDisconnected panel.
        /// </summary>
        public PauseManager PauseMenu(string continueLabel, string backLabel, bool sounds = false)
        {
            var (pause, content) = Panel<PauseManager>("PauseMenu");
            var disconnected = Go<CanvasGroup>("ControllerDisconnected", pause.transform);
            disconnected.alpha = 0;
            pause.Set("_pauseMenu", content.gameObject).Set("_continueButton", Btn("ContinueButton", content, null, continueLabel, sounds))
                .Set("_disconnectedControllerPannel", disconnected);
            Btn("BackToMenuButton", content, pause.BackToMenu, backLabel, sounds);
            return pause;
        }
    }
}
