/*
 * Decides when enemy deaths drop weapon or health pickups, and tracks the pickups on the field.
 * Countdown timers run down while a wave is active, and run at a different rate while a pickup of
 * that kind already exists. OnEnemyDies spawns at most one pickup, when a timer has expired or a
 * pickup left behind must be replaced. OnWaveStart rebuilds the weapon odds from the wave
 * settings, SetSpawnTimes sets the timer ranges, and PickupBase reports despawns through
 * OnPickupDespawned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdvancedInspector;
using Google2u;
using RALVONO.Weapons;
using PathologicalGames;
using THUtils;
using UnityEngine;

namespace RALVONO.Pickup
{
	public class PickupManager : SingletonAutoInstance<PickupManager>
	{
		#region Private Field

		private List<ProbabilityItem<GSWeapons.rowIds>> _weaponProbabilities;
		private List<ProbabilityItem<int>> _healthProbabilities;

		private RangeFloat _weaponTimeRange;
		private RangeFloat _healthTimeRange;
		
		private float _nextWeaponTime = 0f;
		private float _nextHealthTime = 0f;
		
		private List<WeaponPickup> _weaponPickupInstances;
		private List<HealthPickup> _healthPickupInstances;

		/// <summary>
		/// Factor applied to a timer's countdown while a pickup of its kind is already on the
		/// field.
		/// </summary>
		private float _additionalPickupMultiplier;

		private ProbabilityItem<GSWeapons.rowIds> _lastWeapon;
		private GSWeapons.rowIds? _forceRespawnWeapon;
		private bool _forceRespawnHealth;
		private bool _spawnWeapons;
		private bool _onlyOneWeapon = false;
		#endregion

		#region Properties

		public int ActivePickupCount => _healthPickupInstances.Count;

		/// <summary>
		/// Spawning is allowed when there is no WaveManager, or once the current wave number is
		/// above zero.
		/// </summary>
		public bool ShouldSpawnPickups { get { return Singleton<WaveManager>.Instance == null || Singleton<WaveManager>.Instance.CurrentWave > 0;} }
		#endregion

		#region Private Methods

		private void OnEnable()
		{
			_healthProbabilities = new List<ProbabilityItem<int>>();
			foreach (string rowName in GSHealth.Instance.rowNames)
			{
				GSHealth.rowIds rowId = (GSHealth.rowIds)Enum.Parse(typeof(GSHealth.rowIds), rowName);
				GSHealthRow row = GSHealth.Instance.GetRow(rowId);
				
				// Each health sheet row adds one weighted choice, with its drop probability as the
				// weight and its health points as the value.
				_healthProbabilities.Add(new ProbabilityItem<int>(row.DropProbability, row.HealthPoints));
			}
			_additionalPickupMultiplier = GSSettings.Instance.GetRow(GSSettings.rowIds.AdditionalPickupMultiplier).Value;
			_weaponPickupInstances = new List<WeaponPickup>();
			_healthPickupInstances = new List<HealthPickup>();

			// The ranges are only filled by SetSpawnTimes, so at this point they may still hold
			// default values.
			_nextWeaponTime = UnityUtils.RandomBetween(_weaponTimeRange);
			_nextHealthTime = UnityUtils.RandomBetween(_healthTimeRange);

			this.DelayExec(0f, () =>
			{
				if(Singleton<WaveManager>.Instance != null)
				Singleton<WaveManager>.Instance.WaveStart += OnWaveStart;
			});
		}

		private void OnDisable()
		{
			if(Singleton<WaveManager>.Instance != null)
				Singleton<WaveManager>.Instance.WaveStart -= OnWaveStart;
		}

		private void Update()
		{
			// Timers tick only during an active wave. A multiplier of 0.5, for example, halves the
			// countdown rate while a pickup of that kind exists.
			if (Singleton<WaveManager>.Instance != null)
				if (Singleton<WaveManager>.Instance.WaveActive)
				{
					if (_weaponPickupInstances.Count > 0)
						_nextWeaponTime -= Time.deltaTime * _additionalPickupMultiplier;	
					else
						_nextWeaponTime -= Time.deltaTime;

					if (_healthPickupInstances.Count > 0)
						_nextHealthTime -= Time.deltaTime * _additionalPickupMultiplier;
					else
						_nextHealthTime -= Time.deltaTime;

				}
		}
		#endregion
		
		#region Public Methods
		    
		public void SetSpawnTimes(GSWavesRow wave)
		{
			_weaponTimeRange = new RangeFloat(wave.NextWeaponTimeMin, wave.NextWeaponTimeMax);
			_healthTimeRange = new RangeFloat(wave.NextHealthTimeMin, wave.NextHealthTimeMax);
		}
		public PickupBase SpawnHealth(Vector3 position, int amount = -1, Vector3 flyDirection = new Vector3())
		{
			// An amount of -1 draws a random heal value from the health sheet odds.
			if (amount == -1)
				amount = _healthProbabilities.ChooseRandom();
			HealthPickup p = PoolManager.Pickups.Spawn(GetHealthPrefab(amount)).GetComponent<HealthPickup>();
			p.Amount = amount;
			p.transform.position = position;
			p.SetVelocity(flyDirection);
			
			_healthPickupInstances.Add(p);

			return p;
		}

		public void SpawnWeapon(GSWeapons.rowIds weaponType, Transform enemy, Vector3 flyDirection = new Vector3())
		{
			Transform pickup = PickupSetup.Instance.WeaponPickupPrefab.transform;
			WeaponPickup nPickup = PoolManager.Pickups.Spawn(pickup).GetComponent<WeaponPickup>();
			
			nPickup.SetWeapon(weaponType);
			nPickup.transform.position = enemy.position;
			nPickup.SetVelocity(flyDirection);
			
			_weaponPickupInstances.Add(nPickup);
		}
		
		/// <summary>
		/// A pickup despawned for being too far away asks for a replacement. For example, losing a
		/// shotgun pickup makes the next eligible enemy death drop a shotgun regardless of the
		/// timer.
		/// </summary>
		public void OnPickupDespawned(PickupBase pickup, bool forceRespawn)
		{
			if (pickup is WeaponPickup)
			{
				var weaponPickup = (pickup as WeaponPickup);
				if (forceRespawn)
					_forceRespawnWeapon = weaponPickup.WeaponType;
				_weaponPickupInstances.Remove(weaponPickup);
			}
			if (pickup is HealthPickup)
			{
				if (forceRespawn)
					_forceRespawnHealth = true;
				
				_healthPickupInstances.Remove(pickup as HealthPickup);
			}
		}

		#endregion

		public void OnEnemyDies(EnemyBase enemy, Vector3 damageDirection)
		{
			if (Singleton<WaveManager>.Instance == null)
				return;
			
			// Weapons take priority, and the health branch is checked only when no weapon is due,
			// so one death drops at most one pickup. _spawnWeapons stays false until OnWaveStart
			// has filled _weaponProbabilities.
			if (_spawnWeapons && (_nextWeaponTime < 0f || _forceRespawnWeapon.HasValue))
			{
				GSWeapons.rowIds weaponType;
				// The previous pick is passed to ChooseRandom except on the first drop or when
				// only one weapon has a nonzero probability. A pending forced respawn then
				// overrides the random result.
				if (_lastWeapon == null || _onlyOneWeapon)
					weaponType = _weaponProbabilities.ChooseRandom();
				else
					weaponType = _weaponProbabilities.ChooseRandom(_lastWeapon);
				if (_forceRespawnWeapon.HasValue)
					weaponType = _forceRespawnWeapon.Value;
				_forceRespawnWeapon = null;

				_lastWeapon = _weaponProbabilities.First(o => o.Item == weaponType);

				if (ShouldSpawnPickups)
					SpawnWeapon(weaponType, enemy.transform, damageDirection);

				// Timers reset even when ShouldSpawnPickups blocks the drop. A draw of 12 seconds
				// with a drop-rate multiplier of 2 gives 6.
				_nextWeaponTime = UnityUtils.RandomBetween(_weaponTimeRange) / SingletonAutoInstance<GlobalModifier>.Instance.WeaponDroprateMultiplier;
			}
			else if(_nextHealthTime < 0f || _forceRespawnHealth)
			{
				_forceRespawnHealth = false;

				if (ShouldSpawnPickups)
					SpawnHealth(enemy.transform.position, -1, damageDirection);
				_nextHealthTime = UnityUtils.RandomBetween(_healthTimeRange);
			}
		}

		private void OnWaveStart(int wave)
		{
			GSWavesRow settings = Singleton<WaveManager>.Instance.CurrentWaveSettings;
			_weaponProbabilities = new List<ProbabilityItem<GSWeapons.rowIds>>()
			{
				new ProbabilityItem<GSWeapons.rowIds>(settings.ElectroWeaponProbability, GSWeapons.rowIds.Electro),
				new ProbabilityItem<GSWeapons.rowIds>(settings.ShotgunWeaponProbability, GSWeapons.rowIds.Shotgun),
				new ProbabilityItem<GSWeapons.rowIds>(settings.GatlingWeaponProbability, GSWeapons.rowIds.Gatling),
				new ProbabilityItem<GSWeapons.rowIds>(settings.RocketLauncherWeaponProbability, GSWeapons.rowIds.RocketLauncher)
			};
			// Counts the weapons with a nonzero probability. A count of zero turns weapon drops
			// off, and a count of exactly one, such as a shotgun alone, stops the previous pick
			// from being passed.
			int weaponModes = 0;
			if (settings.ElectroWeaponProbability > 0)
				weaponModes++;
			if (settings.ShotgunWeaponProbability > 0)
				weaponModes++;
			if (settings.GatlingWeaponProbability > 0)
				weaponModes++;
			if (settings.RocketLauncherWeaponProbability > 0)
				weaponModes++;

			_spawnWeapons = weaponModes > 0;
			_onlyOneWeapon = weaponModes == 1;
		}

		private Transform GetHealthPrefab(int amount)
		{
			HealthPickup pickup;
			if (PickupSetup.Instance.HealthPickups.TryGetValue(amount, out pickup))
				return pickup.transform;
			// An unknown amount falls back to the first configured prefab, while SpawnHealth still
			// assigns the requested Amount. So a draw of 25 with no prefab of its own heals 25
			// using another entry's model.
			return PickupSetup.Instance.HealthPickups[PickupSetup.Instance.HealthPickups.Keys.First()].transform;
		}
	}
}
