using Google2u;
using RALVONO.Weapons;
using THUtils;
using UnityEngine;

/// <summary>
/// The player's companion drone. It hovers _hoverHeight above the player (or the point the tutorial
/// names), beams at the bomb being defused, points the healing particles at the player while health
/// is below full, and with the DroneAttack perk fires its own gun (DroneWeapon).
/// </summary>
public class PlayerDrone : Singleton<PlayerDrone>
{
    [SerializeField] private float _hoverHeight = 4f;
    [SerializeField] private float _followSpeed = 3f;
    [SerializeField] private Transform _defuseBeam;
    [SerializeField] private GameObject _additionalDefusalParticle;
    [SerializeField] private Transform _gunParent;

    private Transform _target;
    private Bomb _bomb;
    private ParticleSystem _healingParticle;
    private WeaponBase _gun;

    private Vector3 HoverPoint
    {
        get
        {
            var target = _target != null ? _target.position : Singleton<Player>.Instance.transform.position;
            return target + target.normalized * _hoverHeight;
        }
    }

    private void Start()
    {
        transform.position = HoverPoint;
        if (_bomb == null)
        {
            _defuseBeam.gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        var hoverPoint = HoverPoint;
        var up = hoverPoint.normalized;
        transform.position = Vector3.Lerp(transform.position, hoverPoint, Mathf.Min(1, Time.deltaTime * _followSpeed));
        // Faces the bomb while defusing, else the point it follows; its up stays the planet normal.
        var lookAt = _bomb != null ? _bomb.transform.position : hoverPoint - up * _hoverHeight;
        var look = Vector3.ProjectOnPlane(lookAt - transform.position, up);
        if (look.sqrMagnitude > 0.01f)
        {
            transform.rotation = Quaternion.LookRotation(look, up);
        }

        if (_bomb != null)
        {
            // The beam mesh is one unit long on z and is stretched to the bomb.
            _defuseBeam.LookAt(_bomb.transform.position, up);
            _defuseBeam.localScale = new Vector3(1, 1, Vector3.Distance(_defuseBeam.position, _bomb.transform.position));
        }

        if (_healingParticle != null)
        {
            var player = Singleton<PhysicsPlayer>.Instance;
            _healingParticle.transform.LookAt(player.transform.position, up);
            bool healing = !player.IsDead && player.Health < player.MaxHealth;
            if (healing != _healingParticle.isPlaying)
            {
                if (healing)
                {
                    _healingParticle.Play();
                }
                else
                {
                    _healingParticle.Stop();
                }
            }
        }

        if (SingletonAutoInstance<GlobalModifier>.Instance.DroneGun)
        {
            if (_gun == null)
            {
                _gun = WeaponSettings.Instance.SpawnWeaponInstance(GSWeapons.rowIds.DroneGun, false, transform);
                _gun.transform.SetParent(_gunParent != null ? _gunParent : transform);
                _gun.transform.localPosition = Vector3.zero;
                _gun.transform.localRotation = Quaternion.identity;
            }
            _gun.TryShootPlayer();
        }
    }

    public void DefuseBomb(Bomb bomb)
    {
        _bomb = bomb;
        _defuseBeam.gameObject.SetActive(true);
    }

    public void StopDefuse()
    {
        _bomb = null;
        _defuseBeam.gameObject.SetActive(false);
    }

    /// <summary>
    /// FasterDefuseSpeed: the extra particle (a child of the beam) shows with every later beam.
    /// </summary>
    public void SetAdditionalDefusalParticle()
    {
        _additionalDefusalParticle.SetActive(true);
    }

    /// <summary>
    /// HealthRegen: the healing particle is instantiated on the drone.
    /// </summary>
    public void SetHealingParticle(ParticleSystem healingParticlePrefab)
    {
        _healingParticle = Instantiate(healingParticlePrefab, transform);
        _healingParticle.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// The tutorial points the drone at waypoints and pickups; null means the player again.
    /// </summary>
    public void OverrideTargetPoint(Transform target)
    {
        _target = target;
    }
}
