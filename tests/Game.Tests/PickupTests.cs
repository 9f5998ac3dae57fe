using System.Collections.Generic;
using System.Linq;
using Google2u;
using RALVONO.Pickup;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class PickupTests : PlayTest
    {
        static List<T> Lying<T>() where T : PickupBase => Host.Screen.Active<T>().ToList();

        [Fact]
        public void J16_kills_drop_a_weapon_then_health_the_player_collects_them_and_a_lost_pickup_drops_again()
        {
            LoadWave(3);
            // A full game makes the manager at the first wave's start; it hears the wave starts after that.
            Assert.NotNull(PickupManager.Instance);
            UntilActive(); // both drop timers have run out when the wave starts
            P.Damage(40, Vector3.zero, DamageType.Default);
            float hurt = P.Health;
            Kill(Spawn(GSEnemies.rowIds.Melee, 0)); // at the player: the pickup falls back on them
            Assert.Single(Lying<WeaponPickup>());
            Assert.Empty(Lying<HealthPickup>());
            var weapon = Lying<WeaponPickup>()[0].WeaponType;
            Assert.True((float)typeof(GSWavesRow).GetField(weapon + "WeaponProbability").GetValue(W.CurrentWaveSettings) > 0, weapon + " has no weight in this wave");
            Kill(Spawn(GSEnemies.rowIds.Melee, 0));
            Assert.Single(Lying<HealthPickup>());
            RunUntil(() => P.ActiveWeapon.WeaponType == weapon && P.Health > hurt, 4, "both pickups collected");
            RunUntil(() => Lying<PickupBase>().Count == 0, 1, "the collected pickups flying in");

            var ahead = PickupManager.Instance.SpawnHealth(P.transform.position + P.transform.right * 10, 25);
            ahead.GetComponent<Rigidbody>().velocity = P.transform.right * 20 + P.transform.up * 30; // as the tutorial throws its pickup
            Run(4); // it comes to rest where it lands
            var rest = ahead.transform.position;
            Run(1);
            Assert.True(Vector3.Distance(rest, ahead.transform.position) < 0.05f, "still sliding");
            Cmd("steer", ahead.name);
            Play(() => !ahead.gameObject.activeSelf, 8, "walking to the pickup and collecting it");
            Cmd("release");

            PickupManager.Instance.SpawnHealth(-P.transform.position, 25); // on the far side
            RunUntil(() => Lying<HealthPickup>().Count == 0, 2, "the far pickup taken back");
            Kill(Spawn(GSEnemies.rowIds.Melee, 0)); // the timers run again, but the lost pickup comes back
            Assert.Single(Lying<HealthPickup>());
            Assert.Empty(Lying<WeaponPickup>());
        }

        [Fact]
        public void Pickups_are_refused_at_full_health_or_for_the_same_full_weapon_and_none_drop_in_the_first_wave()
        {
            ToActive(0);
            Kill(Spawn(GSEnemies.rowIds.Melee, 0));
            Assert.Empty(Lying<PickupBase>());
            var health = PickupManager.Instance.SpawnHealth(P.transform.position, 25);
            Run(3); // back on the player after its flight
            Assert.True(health.gameObject.activeSelf, "collected at full health");
            P.Damage(10, Vector3.zero, DamageType.Default);
            RunUntil(() => !health.gameObject.activeSelf, 1, "the health pickup collected");
            Assert.Equal(P.MaxHealth, P.Health);
            P.Damage(10, Vector3.zero, DamageType.Default);
            Assert.Same(health, PickupManager.Instance.SpawnHealth(P.transform.position, 25)); // the same one, from the pool
            health.GetComponent<Rigidbody>().velocity = Vector3.zero; // dropped at the player's feet
            Run(0.3f);
            Assert.Equal(P.MaxHealth - 10, P.Health); // not collected within the no-pickup time

            P.EquipWeapon(GSWeapons.rowIds.Shotgun);
            PickupManager.Instance.SpawnWeapon(GSWeapons.rowIds.Shotgun, P.transform);
            Run(3);
            Assert.Single(Lying<WeaponPickup>());
            P.ActiveWeapon.CurrentAvailableTime -= 1; // a shell spent
            RunUntil(() => Lying<WeaponPickup>().Count == 0, 1, "the shotgun pickup collected");
            Assert.Equal(P.ActiveWeapon.AvailableTime, P.ActiveWeapon.CurrentAvailableTime);
        }
    }
}
