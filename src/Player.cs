/*
 * Steers the player model each frame toward a living enemy view target, or toward the walk
 * direction point when there is none. It turns more slowly while a shotgun reloads and eases the
 * model upward while the jetpack runs. Weapon equips and perk selections re-run OnEquipWeapon,
 * which shows and sizes the range indicator mapped to the current weapon.
 */
using System;
using AdvancedInspector;
using DG.Tweening;
using Google2u;
using RALVONO.Weapons;
using ProceduralToolkit;
using THUtils;
using UnityEngine;
using Input = UnityEngine.Input;
using Random = UnityEngine.Random;

public partial class Player : Singleton<Player>
{
	[SerializeField]
	private Transform _berserkParticleParrent;

	[SerializeField]
	private RangeObjectMapping _rangeIndicator = new RangeObjectMapping();
	
	[SerializeField]
	private float _turnSpeedFactor = 5f;

	[SerializeField]
	private float _shotgunTurnSpeed = 2.5f;

	[SerializeField]
	private float _flyHeight = 1f;
	
	/// <summary>
	/// Created in Start as a sibling of the player under the same parent, so its local yaw can be
	/// compared directly with the player's local rotation.
	/// </summary>
	private Transform _helperTransform;
	
	private float _targetDirection = 0f;
	private float _viewDirection = 0f;
	
	private EnemyBase _viewTarget;
	private Vector3 _walkDirectionTarget;
	
	public bool LooksAtTarget { get; private set; }

	#region DEBUG_TOOLS
	
	private Vector3 targetDir;
	
	#endregion
	
	private ParticleSystem _berserkParticleInstance;
	/// <summary>
	/// While this is true, Update returns at once, so the rotation set by ForceLookAt stays in
	/// place.
	/// </summary>
	private bool _forceLook;

	private void Start()
	{
		THUtils.Singleton<PhysicsPlayer>.Instance.OnEquipWeapon += OnEquipWeapon;
		THUtils.Singleton<PerkManager>.Instance.AfterPerkSelection += InstanceOnAfterPerkSelection;

		foreach (var indicator in _rangeIndicator)
		{
			indicator.Value.SetActive(false);
		}
		OnEquipWeapon(THUtils.Singleton<PhysicsPlayer>.Instance.ActiveWeapon);

		_viewDirection = transform.localRotation.eulerAngles.y;

		_helperTransform = new GameObject("helpTransform").transform;
		_helperTransform.parent = transform.parent;
	}


	float GetAngleToWorldSpacePoint(Vector3 targetPoint)
	{
		_helperTransform.position = transform.position;
		
		// The player's position vector is used as the up direction, so the heading is measured
		// around the line from the world origin through the player, matching a planet centred at
		// the origin.
		_helperTransform.LookAt(targetPoint, transform.position);

		return _helperTransform.localEulerAngles.y;
	}


	/// <summary>
	/// Wraps an angle into [0, 360) for inputs from -360 upward: -30 becomes 330 and 370 becomes
	/// 10.
	/// </summary>
	float NormalizeAngle(float f)
	{
		if (f < 0f)
			f += 360f;
		return f % 360f;
	}

	private void Update()
	{
		if (_forceLook)
			return;

		bool hasValidTarget = _viewTarget != null && !_viewTarget.IsDead;
		if (!hasValidTarget)
		{
			_targetDirection = GetAngleToWorldSpacePoint(_walkDirectionTarget);
		}
		else
		{
			_targetDirection = GetAngleToWorldSpacePoint(_viewTarget.transform.position);
		}

		bool shotgunReloading = Singleton<PhysicsPlayer>.Instance.ActiveWeapon != null &&
								  Singleton<PhysicsPlayer>.Instance.ActiveWeapon.IsReloading &&
								  Singleton<PhysicsPlayer>.Instance.ActiveWeapon.WeaponType == GSWeapons.rowIds.Shotgun;
		float turnSpeed = shotgunReloading ? _shotgunTurnSpeed : _turnSpeedFactor;

		// Each frame covers deltaTime × turnSpeed of the remaining angle, capped at the full gap,
		// so at 50 fps with a speed of 5 it closes 10% per frame. LerpAngle takes the short way
		// round, and the result is then wrapped back into range.
		_viewDirection = NormalizeAngle(Mathf.LerpAngle(_viewDirection, _targetDirection,
			Mathf.Min(1f, Time.deltaTime * turnSpeed)));
		// The player counts as aiming only when a living target exists and the smoothed heading is
		// within 20 degrees of it.
		if (hasValidTarget)
			LooksAtTarget = Mathf.Abs(Mathf.DeltaAngle(_viewDirection, _targetDirection)) < 20f;
		else
			LooksAtTarget = false;

		transform.localRotation = Quaternion.Euler(new Vector3(0, _viewDirection, 0));

		transform.localPosition = Vector3.Lerp(transform.localPosition, THUtils.Singleton<PhysicsPlayer>.Instance.JetpackActive ? new Vector3(0, _flyHeight, 0) : Vector3.zero, 5f * Time.deltaTime);

		if (_berserkParticleInstance != null)
		{
			var emission = _berserkParticleInstance.emission;
			// Emission rises with missing health and is cut to zero when under 0.3. A health ratio
			// of 0.4 gives 0.6 and a rate of 30, while a ratio of 0.8 gives 0.2 and no particles.
			float emis = 1 - (THUtils.Singleton<PhysicsPlayer>.Instance.Health / THUtils.Singleton<PhysicsPlayer>.Instance.MaxHealth);
			if (emis < 0.3f)
				emis = 0f;
			emission.rate = Mathf.RoundToInt(emis * 50f);
		}
	}

	/// <summary>
	/// Snaps the yaw at once and leaves _viewDirection untouched, so after ResetForceLookAt the
	/// smoothing resumes from the earlier heading.
	/// </summary>
	public void ForceLookAt(Vector3 worldPosition)
	{
		_forceLook = true;
		transform.localRotation = Quaternion.Euler(new Vector3(0, GetAngleToWorldSpacePoint(worldPosition), 0));
	}

	public void ResetForceLookAt()
	{
		_forceLook = false;
	}
	

	public bool Collision()
	{
		return Physics.CheckSphere(transform.position, 0.05f, LayerMask.GetMask("CollisionObjects"), QueryTriggerInteraction.Collide);
	}

	public void SetViewTarget(EnemyBase viewTarget)
	{
		_viewTarget = viewTarget;
	}

	public void SetWalkDirection(Vector3 walkDirection)
	{
		if (walkDirection.magnitude >= 0f)
		{
			_walkDirectionTarget = walkDirection;
		}
	}

	public void SpawnBerserkParticles(ParticleSystem berserkParticlePrefab)
	{
		_berserkParticleInstance = Instantiate(berserkParticlePrefab, _berserkParticleParrent);
		_berserkParticleInstance.transform.localPosition = Vector3.zero;
		_berserkParticleInstance.transform.localRotation = Quaternion.identity;
		_berserkParticleInstance.transform.localScale = Vector3.one;// localscale
	}

	private void InstanceOnAfterPerkSelection()
	{
		OnEquipWeapon(THUtils.Singleton<PhysicsPlayer>.Instance.ActiveWeapon);
	}

	public void HideRangeIndicators()
	{
		foreach (var indicator in _rangeIndicator)
		{
			indicator.Value.SetActive(false);
		}
	}

	public void ActivateRangeIndicators()
	{
		OnEquipWeapon(THUtils.Singleton<PhysicsPlayer>.Instance.ActiveWeapon);
	}
	
	private void OnEquipWeapon(WeaponBase newWeapon)
	{
		
		foreach (var indicator in _rangeIndicator)
		{ 
			indicator.Value.SetActive(false);
		}
		UpdateRangeIndicator(newWeapon, false);
	}
	

	/// <summary>
	/// A weapon with no entry in _rangeIndicator leaves every indicator hidden.
	/// </summary>
	private void UpdateRangeIndicator(WeaponBase newWeapon, bool drawGizmos)
	{
		if (_rangeIndicator.ContainsKey(newWeapon.WeaponType))
		{
			var indicator = _rangeIndicator[newWeapon.WeaponType];
			
			float range = newWeapon.Range;
			Vector2 intersection1 = Vector2.zero;
			Vector2 intersection2 = Vector2.zero;
			// The arguments describe the planet's cross-section, a circle of PlanetMarker.Radius
			// at the origin, and a circle of the weapon's range centred on its top point (0,
			// Radius).
			CircleHelper.FindCircleCircleIntersections(0f, 0f,
				PlanetMarker.Radius, 0f, PlanetMarker.Radius, range,
				out intersection1, out intersection2);
			
			if (drawGizmos)
			{
				Gizmos.color = Color.grey.WithA(0.5f);
				Gizmos.DrawSphere(Vector3.up * PlanetMarker.Radius, range);
			
				Gizmos.color = Color.blue;
				Gizmos.DrawSphere(intersection1, 1f);
				Gizmos.DrawSphere(intersection2, 1f);
			}

			float width = Mathf.Abs(intersection1.x);
			indicator.transform.localPosition = Vector3.up * (intersection1.y - PlanetMarker.Radius);
			indicator.transform.localScale = THUtils.UnityUtils.ToVector3(width);

			if (newWeapon.WeaponType != GSWeapons.rowIds.Shotgun)
			{
				// Sets the child's x scale to 10 / width to cancel the parent's uniform scale on
				// that axis. A width of 20 gives 0.5, which leaves an effective x scale of 10
				// relative to the indicator's parent.
				indicator.transform.GetChild(0).localScale = new Vector3(1f / (width * 0.1f), 1f, 1f);
			}

			indicator.SetActive(true);
		}
	}


	private partial class CircleHelper
	{
		
	}

	#region
	

	[Serializable]
	private class RangeObjectMapping : UDictionary<GSWeapons.rowIds, GameObject>
	{
	}
	#endregion
}
