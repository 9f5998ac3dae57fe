/*
 * Asset-backed singleton that holds the pickup prefabs and tuning values the pickup classes read
 * through its getters. These are the weapon and energy prefabs, the health prefabs keyed by heal
 * amount, the delay before a new pickup can be collected, and the sideways and outward forces
 * applied when a pickup is launched.
 */
using System;
using AdvancedInspector;
using RALVONO.Pickup;
using THUtils;
using UnityEngine;
using Random = UnityEngine.Random;

public class PickupSetup : ScriptableSingleton<PickupSetup>
{
	[Serializable]
	public class HealthPickupDictionary : UDictionary<int, RALVONO.Pickup.HealthPickup>
	{
	}

	[SerializeField]
	private WeaponPickup _weaponPickupPrefab;

	[SerializeField]
	private EnergyPickup _energyPickupPrefab;

	[SerializeField]
	private HealthPickupDictionary _healthPickups;

	[SerializeField]
	private float _notPickupTime = 0.7f;

	[SerializeField]
	private float _pickupSpawnForce = 4f;

	[SerializeField]
	private float _pickupSpawnForceUp = 30f;

	public EnergyPickup EnergyPickupPrefab
	{
		get { return _energyPickupPrefab; }
	}

	public HealthPickupDictionary HealthPickups
	{
		get { return _healthPickups; }
	}

	public float PickupSpawnForce
	{
		get { return _pickupSpawnForce; }
	}

	public WeaponPickup WeaponPickupPrefab
	{
		get { return _weaponPickupPrefab; }
	}
	public float NotPickupTime => _notPickupTime;

	public float PickupSpawnForceUp => _pickupSpawnForceUp;
}
