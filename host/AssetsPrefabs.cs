/*
 * Builds the combat prefabs: the layer collision rules, the weapon prefabs with their projectiles
 * collected into WeaponSettings, the enemy prefabs in EnemyPrefabs, the mine, the bomb and the
 * bombs' no-spawn marker. CollisionMatrix runs first in RegisterAll. Weapons and Enemies run near
 * its end and load effect prefabs that RegisterAll registered earlier by path. Local builder
 * functions give each kind its repeated shape, and the caller chains the type-specific fields onto
 * the component they return. The two layer constants tie the prefabs to the matrix: the defuse and
 * fast laser triggers go on BombTriggerLayer, the boss's leg triggers on NoCollisionLayer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Google2u;
using RALVONO.Weapons;
using UnityEngine;
using UnityEngine.UI;
using static Host.Build;

namespace Host
{
    public static partial class Assets
    {
        /// <summary>Layers of the project's collision matrix that THLayers does not name: triggers that touch only the
        /// player (the bomb's defuse trigger, the walking bomb's fast lasers) and colliders that touch nothing (shapes read
        /// by code only).</summary>
        public const int BombTriggerLayer = 30, NoCollisionLayer = 31;

        /// <summary>One prefab per GSEnemies id (EnemySpawn._enemyPrefabs), in id order.</summary>
        public static EnemyBase[] EnemyPrefabs { get; private set; }
        /// <summary>
        /// Bomb, Mine and NoBombSpawn are each set once, in Enemies.
        /// </summary>
        public static GameObject Bomb { get; private set; }
        public static GameObject Mine { get; private set; }
        public static GameObject NoBombSpawn { get; private set; }

        /// <summary>
        /// The project's layer collision matrix (Physics.IgnoreLayerCollision): craters' solid enemy colliders
        /// (EnemyCollision) let the player through, Player x Craters is off until PhysicsPlayer turns it on, pickups
        /// touch the ground and the pickup collector only, query-only layers touch nothing.
        /// </summary>
        static void CollisionMatrix()
        {
            int L(string name) => LayerMask.NameToLayer(name);
            void Only(int layer, params int[] with)
            {
                // Turns collision between layer and each of the 32 layers on for the listed ones
                // and off for all others; with nothing listed the layer touches nothing. The
                // setting is symmetric, so it also rewrites that column in every other layer's
                // row.
                for (int i = 0; i < 32; i++) Physics.IgnoreLayerCollision(layer, i, !with.Contains(i));
            }
            // Pickups collide with Ground and with each other.
            Only(L("Pickup"), L("Ground"), L("Pickup"));
            Only(BombTriggerLayer, L("Player"), L("Player_CombatJetpack"));
            // These layers are made to touch nothing, so they are found only by queries.
            foreach (var layer in new[] { L("NoBombSpawning"), L("EnemySpawnPoint"), L("BossBombBlocker"), NoCollisionLayer }) Only(layer);
            foreach (var player in new[] { L("Player"), L("Player_CombatJetpack") })
            {
                // Run last, so these two pairs end up off whatever the calls above set for them.
                Physics.IgnoreLayerCollision(player, L("EnemyCollision"));
                Physics.IgnoreLayerCollision(player, L("Craters"));
            }
        }

        // A weapon prefab per GSWeapons id, with its projectiles, in WeaponSettings.
        static void Weapons()
        {
            // Builds a projectile prefab with a 0.5 trigger and a gravity-free body. The type
            // defaults to Projectile.
            GameObject Shot(string name, bool hitsPlayer, Type type = null)
            {
                var go = Prefab(name);
                go.Trigger(0.5f);
                var body = go.AddComponent<Rigidbody>();
                body.useGravity = false;
                // Only the spitter's acid ball gets a non-kinematic body.
                body.isKinematic = type != typeof(ProjectileSpitter);
                var shot = go.AddComponent(type ?? typeof(Projectile));
                // The spitter ball is the one shot that is not given _hitsPlayer.
                if (type != typeof(ProjectileSpitter)) shot.Set("_hitsPlayer", hitsPlayer);
                if (type == typeof(ProjectileRocket))
                    shot.Set("_explosionParticle", Resources.Load<GameObject>("Effects/FXExplosionRocket")).Set("_explosionSound", Clip("RocketExplosion"));
                Rend(Go("Mesh", go.transform));
                return go;
            }
            var entries = new List<WeaponSettings.WeaponEntry>();
            // Builds one weapon per id, adds its entry to the list in call order, and returns the
            // weapon for type-specific fields.
            T W<T>(GSWeapons.rowIds id, GameObject shot = null) where T : WeaponBase
            {
                var go = Prefab("Weapon" + id);
                // Two shoot clips per id, for example "ShootGatling1" and "ShootGatling2".
                var weapon = go.AddComponent<T>().Set("_shootSounds", Clips("Shoot" + id, 2)).Set("_uiBarColor", new Color(0.2f, 0.8f, 1));
                weapon.ProjectileSpawnPoint = Go("ProjectileSpawnPoint", go.transform).transform;
                // Shots leave one unit up and one unit forward of the weapon's root.
                weapon.ProjectileSpawnPoint.localPosition = new Vector3(0, 1, 1);
                if (shot != null) weapon.Set("_projectilePrefab", shot);
                entries.Add(new WeaponSettings.WeaponEntry { Type = id, Prefab = weapon, PickupMesh = Box("Pickup" + id) });
                return weapon;
            }
            // The default weapon gets two projectiles: the normal bullet and a stronger one.
            W<StandardWeapon>(GSWeapons.rowIds.Default, Shot("PlayerBullet", false)).Set("_strongerProjectile", Shot("PlayerBulletStrong", false));
            W<ShotgunWeapon>(GSWeapons.rowIds.Shotgun).Set("_particle", Resources.Load<GameObject>("Effects/FXMuzzleFlashShotGun"))
                .Set("_enemyHitParticle", Resources.Load<GameObject>("Effects/FXImpactMetal"));
            W<AlternatingShotWeapon>(GSWeapons.rowIds.Gatling).Set("_projectilePrefabs", new[] { Shot("GatlingBulletLeft", false), Shot("GatlingBulletRight", false) })
                .Set("_startAudio", Clip("GatlingStart")).Set("_loopAudio", Clip("GatlingLoop")).Set("_stopAudio", Clip("GatlingStop"));
            W<ElectroWeapon>(GSWeapons.rowIds.Electro).Set("_startShootSound", Clip("ElectroStart")).Set("_switchTargetSound", Clip("ElectroSwitch"))
                .Set("_additionalTarget", Clip("ElectroAdditional")).Set("_loopShooting", Clip("ElectroLoop"));
            W<RocketLauncher>(GSWeapons.rowIds.RocketLauncher, Shot("PlayerRocket", false, typeof(ProjectileRocket)));
            W<DroneWeapon>(GSWeapons.rowIds.DroneGun, Shot("DroneBullet", false));
            W<SpitterWeapon>(GSWeapons.rowIds.Spitter, Shot("SpitterAcidBall", true, typeof(ProjectileSpitter)));
            // One enemy bullet prefab is shared by three enemy weapons.
            var enemyBullet = Shot("EnemyBullet", true);
            W<EnemyStandardWeapon>(GSWeapons.rowIds.EnemyShooter, enemyBullet);
            W<EnemyRocketLauncherWeapon>(GSWeapons.rowIds.EnemyRocketLauncher, Shot("EnemyRocket", true, typeof(ProjectileRocket)));
            // The same weapon type serves two ids, so _weaponType is set on each of these two
            // weapons.
            W<EnemyStandardWeapon>(GSWeapons.rowIds.WalkingBombGun, enemyBullet).Set("_weaponType", GSWeapons.rowIds.WalkingBombGun);
            W<BigShooterWeapon>(GSWeapons.rowIds.EnemyTank, enemyBullet).Set("_weaponType", GSWeapons.rowIds.EnemyTank);
            // WeaponSettings receives every entry added by W above.
            Asset<WeaponSettings>("WeaponSettings").Set("_weapons", entries);
        }

        // The enemies (one per GSEnemies id), the bomb (BombHolder "Bomb"), the mine and the bombs' no-spawn marker.
        static void Enemies()
        {
            // Builds the shape every enemy shares: a rotation-locked body without gravity, a root
            // sphere, planet gravity, an animated model, a health bar, and hit and death clips.
            T E<T>(GSEnemies.rowIds id, float radius, bool big) where T : EnemyBase
            {
                // Named after the id and put on the BigEnemy or Enemy layer.
                var go = Prefab(id.ToString(), null, big ? "BigEnemy" : "Enemy");
                var body = go.AddComponent<Rigidbody>();
                body.useGravity = false;
                body.freezeRotation = true;
                go.AddComponent<SphereCollider>().radius = radius; // round the root, where shots aim
                go.AddComponent<PlanetGravity>();
                var model = Go<Animator>("Model", go.transform);
                Rend(model.gameObject);
                var bar = Go<EnemyHealthbar>("Healthbar", go.transform);
                // The bar floats one unit above twice the radius: a radius of 1.5 puts it at y =
                // 4.
                bar.transform.localPosition = new Vector3(0, radius * 2 + 1, 0);
                bar.Set("_bar", MeshBar("Bar", bar.transform)).Set("_background", Go("Background", bar.transform));
                // Clips are named after the id, for example "MeleeHit1", "MeleeHit2",
                // "MeleeDeath1" and "MeleeDeath2".
                return go.AddComponent<T>().Set("_type", id).Set("_damageTakenSound", Clips(id + "Hit", 2)).Set("_deathSound", Clips(id + "Death", 2));
            }
            T Shooter<T>(GSEnemies.rowIds id, float radius, GSWeapons.rowIds weapon, bool big = false) where T : EnemyShooter
            {
                // Every shooter is put on the BigEnemy layer; the big argument only sets _big.
                var e = E<T>(id, radius, true);
                return e.Set("_animator", e.GetComponentInChildren<Animator>(true)).Set("_weapon", weapon).Set("_big", big)
                    .Set("_weaponParent", Go("WeaponParent", e.transform).transform);
            }
            // Built before the array because it needs extra children and fields; it takes its
            // place in the id order below.
            var worm = E<EnemyWorm>(GSEnemies.rowIds.Worm, 3, true);
            var attack = Go("AttackCollider", worm.transform).Trigger(worm.StopDistanceMax); // reaches where it stops
            var source = Go<AudioSource>("MovementSound", worm.transform);
            // Looping movement audio that code must start.
            source.playOnAwake = false;
            source.loop = true;
            source.clip = Clip("WormMovement", 2);
            worm.Set("_attackAnimTrigger", "attack").Set("_hideAnimTrigger", "hide").Set("_attackCollider", attack).Set("_normalCollider", worm.GetComponent<SphereCollider>())
                .Set("_normalMoveParticles", Ps("MoveParticles", worm.transform)).Set("_lavaMoveParticles", Ps("LavaMoveParticles", worm.transform))
                .Set("_enemyHealthbar", worm.GetComponentInChildren<EnemyHealthbar>(true)).Set("_appearSound", Clip("WormAppear")).Set("_hideSound", Clip("WormHide"))
                .Set("_wormExplosionSound", Clip("WormExplosion")).Set("_movementSource", source).Set("_deathAnimationLength", 3f);
            // Entries follow the id order; moving one breaks the match between id and prefab.
            EnemyPrefabs = new EnemyBase[]
            {
                E<EnemyMelee>(GSEnemies.rowIds.Melee, 1.5f, false).Set("_jumpAnimTrigger", "jump").Set("_big", true),
                E<EnemyMelee>(GSEnemies.rowIds.MeleeSmall, 1.2f, false).Set("_jumpAnimTrigger", "jump").Set("_small", true),
                Shooter<EnemyShooter>(GSEnemies.rowIds.Shooter, 1.5f, GSWeapons.rowIds.EnemyShooter),
                Shooter<EnemyTank>(GSEnemies.rowIds.Tank, 3, GSWeapons.rowIds.EnemyTank, true),
                Shooter<EnemySpitter>(GSEnemies.rowIds.Spitter, 2, GSWeapons.rowIds.Spitter, true),
                Shooter<EnemyJetpack>(GSEnemies.rowIds.Jetpack, 1.5f, GSWeapons.rowIds.EnemyShooter),
                Shooter<EnemyJetpackBoss>(GSEnemies.rowIds.JetpackBoss, 3, GSWeapons.rowIds.EnemyShooter, true)
                    .Set("_deathStart", Clip("JetpackBossDeathStart")).Set("_deathLoop", Clip("JetpackBossDeathLoop")).Set("_deathEnd", Clip("JetpackBossDeathEnd")),
                worm,
                WalkingBomb(E<EnemyWalkingBomb>(GSEnemies.rowIds.WalkingBomb, 8, true)),
            };

            // The NoBombSpawning layer touches nothing, so this radius-8 trigger is found only by
            // queries.
            NoBombSpawn = Prefab("NoBombSpawn", null, "NoBombSpawning");
            NoBombSpawn.Trigger(8);

            // The mine: an outer trigger starts the countdown, an inner one explodes it at once.
            Mine = Prefab("Mine");
            Rend(Go("Mesh", Mine.transform));
            // Radius 8 starts a 2-second countdown; radius 2 explodes the mine at once.
            Mine.AddComponent<Mine>().Set("_activationTrigger", Go("ActivationTrigger", Mine.transform).Trigger(8))
                .Set("_instantExplodeCollider", Go("InstantExplodeTrigger", Mine.transform).Trigger(2))
                .Set("_explosionCountdownTime", 2f).Set("_warningSignal", Ps("WarningSignal", Mine.transform)).Set("_activation", Clip("MineActivation", 2))
                .Set("_explosion", Clip("MineExplosion")).Set("_animator", Go<Animator>("Model", Mine.transform));

            // The bomb: flies in, lands, is defused in its trigger (on the layer that touches only the player).
            Bomb = Prefab("Bomb");
            var bt = Bomb.transform;
            var bb = Go<BombBase>("BombBase", bt);
            // A capsule of radius 2 and height 6 lying along z (direction 2), as the solid bomb
            // body.
            var capsule = Go<CapsuleCollider>("BombBody", bb.transform, "CollisionObjects");
            capsule.radius = 2;
            capsule.height = 6;
            capsule.direction = 2;
            Go<Animator>("BombModel", bb.transform);
            var defuseParent = Go("DefuseParent", bb.transform);
            // The defuse area has radius 6 and, on BombTriggerLayer, reacts only to players.
            var defuse = Go("DefuseTrigger", defuseParent.transform).Trigger(6);
            defuse.gameObject.layer = BombTriggerLayer;
            var ring = Go<CircularBar>("DefuseBar", bb.transform);
            ring.Set("_renderer", Rend(ring.gameObject).renderer);
            var light = Go("LightEndMarker", bb.transform);
            // The light's end marker sits 30 units behind the bomb.
            light.transform.localPosition = new Vector3(0, 0, -30);
            var stages = new BombBase.DefuseEffectsHolder[3];
            // Three defuse stages, each with its own object to switch off and its own clip, all
            // sharing the dust cloud effect.
            for (int i = 0; i < 3; i++)
                stages[i] = new BombBase.DefuseEffectsHolder
                {
                    Deactivate = Go("DefusePart" + i, bb.transform), ParticlePrefab = Resources.Load<GameObject>("Effects/FXSmallDustClouds").GetComponent<ParticleSystem>(),
                    Sound = Clip("DefuseStage" + i),
                };
            bb.Set("_flyingParticlesHolder", Go("FlyingParticles", bb.transform).transform).Set("_defuseBar", ring).Set("_lightEndMarker", light.transform)
                .Set("_defuseParent", defuseParent.transform).Set("_defuseParticle", Ps("DefuseSparks", bb.transform)).Set("_defuseCollider", defuse.gameObject)
                .Set("_defuseEffects", stages);
            var parts = Go<BombPartsFlyDeactivate>("Parts", bt);
            parts.Set("_partsToDeactivateWhileFlying", new[] { Go("Fins", parts.transform) }).Set("_lights", new[] { Go("Light1", parts.transform), Go("Light2", parts.transform) });
            // The marker is a UI image prefab, given to the bomb as _markerImagePrefab.
            var marker = Prefab("BombMarker");
            marker.AddComponent<RectTransform>();
            marker.AddComponent<Image>();
            Bomb.AddComponent<WhiteCat.Paths.MoveAlongPathWithSpeed>();
            // The defuse takes 5 on the bomb's _defuseTime.
            Bomb.AddComponent<Bomb>().Set("_defuseTime", 5f).Set("_explodeSound", Clip("BombExplode", 2)).Set("_defuseSound", Clip("BombDefused"))
                .Set("_defuseProgressSound", Clip("BombDefuseProgress", 2)).Set("_explosionWarnAnimator", Go<Animator>("WarnLight", bt)).Set("_markerImagePrefab", marker.transform)
                .Set("_bombSpecificPartsToDeactivateWhileFlying", new[] { Go("Antenna", bt) }).Set("_landingSound", Clip("BombLanding"));
        }

        // The walking bomb boss: three attacks (gun, rotating lasers, rockets), shield, damage stages, legs.
        static EnemyWalkingBomb WalkingBomb(EnemyWalkingBomb boss)
        {
            var t = boss.transform;
            var body = boss.GetComponent<SphereCollider>();
            // The sphere's centre is lifted by its radius: radius 8 gives centre (0, 8, 0), so the
            // sphere rests on the root.
            body.center = Vector3.up * body.radius; // on its feet: its walk keeps the root on the ground
            var lasers = Go<WalkingBombLasersRotating>("Lasers", t);
            lasers.transform.localPosition = Vector3.up; // the beams sweep a unit above the ground
            var laser = Go<BombLaser>("Laser", lasers.transform);
            laser.transform.localRotation = Quaternion.Euler(-90, 0, 0); // spins about the boss's up
            // The kinematic body lets the spinning laser's children take part in trigger contacts.
            laser.gameObject.AddComponent<Rigidbody>().isKinematic = true;
            Go<DamageLaserMarker>("LaserBeam", laser.transform).transform.localRotation = Quaternion.Euler(0, 90, 0); // out sideways
            var second = Go("SecondLaser", laser.transform);
            // The second beam points the opposite way, so together they sweep both sides.
            Go<DamageLaserMarker>("LaserBeam", second.transform).transform.localRotation = Quaternion.Euler(0, -90, 0);
            lasers.Set("_laserParent", laser).Set("_secondLaser", second).Set("_swooshParticles", Ps("Swoosh", lasers.transform));
            // A radius-12 trigger that touches only players.
            var fast = Go("FastDamageTrigger", lasers.transform).Trigger(12);
            fast.gameObject.layer = BombTriggerLayer;
            fast.gameObject.SetActive(false); // on in the fast phase only
            lasers.Set("_fastDamageTriggerObject", fast.gameObject);
            // Three damage stages and the smoke, all switched off at first.
            var damage = new[] { Go("Damage1", t), Go("Damage2", t), Go("Damage3", t), Ps("Smoke", t).gameObject };
            foreach (var d in damage) d.SetActive(false);
            // Four looping leg dust systems, each with a radius-2 trigger.
            var legs = Enumerable.Range(1, 4).Select(i => Ps("Leg" + i, t)).ToArray();
            foreach (var leg in legs)
            {
                leg.gameObject.Trigger(2);
                leg.gameObject.layer = NoCollisionLayer;
            }
            var shield = Go("Shield", t);
            shield.SetActive(false);
            return boss.Set("_shooting", Go<WalkingBombShooting>("Gun", t)).Set("_lasers", lasers).Set("_rockets", Go<WalkingBombRockets>("Rockets", t))
                .Set("_shield", shield).Set("_damageObjects", damage).Set("_animator", boss.GetComponentInChildren<Animator>(true)).Set("_legDustParticles", legs)
                .Set("_warningBar", Rend(Go("WarningBar", t)).renderer).Set("_warningAlphaBlink", new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1)))
                .Set("_phaseChangeParticles", Ps("PhaseChange", t)).Set("_footstepTrigger", new[] { Go("FootstepLeft", t).Trigger(1).gameObject, Go("FootstepRight", t).Trigger(1).gameObject });
        }

        /// <summary>A MeshBar (a renderer whose x scale shows the fill).</summary>
        public static MeshBar MeshBar(string name, Transform parent)
        {
            // The bar's renderer gets its own box and material.
            var go = Go(name, parent);
            Rend(go);
            return go.AddComponent<MeshBar>();
        }
    }
}
