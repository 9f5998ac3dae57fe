/*
 * Each frame picks one footprint system from the walk state and the colour timer, and makes sure
 * only that one plays. The colour setters and OnPerkEnable only change which system counts as
 * current; Update does all the starting and stopping.
 */
using THUtils;
using UnityEngine;

/// <summary>
/// Footprints behind the walking player: plain ones (glowing once the HigherSpeed perk is taken),
/// or for _colorDuration seconds acid or blood ones after stepping in acid or blood.
/// </summary>
public class PlayerFootstepManager : Singleton<PlayerFootstepManager>
{
    [SerializeField] private ParticleSystem _normalFootsteps;
    [SerializeField] private ParticleSystem _perkFootsteps;
    [SerializeField] private ParticleSystem _acidFootsteps;
    [SerializeField] private ParticleSystem _bloodFootsteps;
    [SerializeField] private float _colorDuration = 3f;
    [SerializeField] private float _minWalkSpeed = 1f;

    private ParticleSystem _colored;
    /// <summary>
    /// Counts down every frame and goes negative when idle; a positive value keeps _colored in use.
    /// </summary>
    private float _colorTimeLeft;

    public void SetFootstepsColorAcid()
    {
        _colored = _acidFootsteps;
        _colorTimeLeft = _colorDuration;
    }

    public void SetFootstepsColorBlood()
    {
        _colored = _bloodFootsteps;
        _colorTimeLeft = _colorDuration;
    }

    public void OnPerkEnable()
    {
        _normalFootsteps.Stop();
        // After the swap, the perk system stands in for the normal one in Update, and the stopped
        // plain system is no longer touched.
        _normalFootsteps = _perkFootsteps;
    }

    private void Update()
    {
        _colorTimeLeft -= Time.deltaTime;
        var player = Singleton<PhysicsPlayer>.Instance;
        bool walking = !player.InAir && !player.JetpackActive && !player.IsDead && player.CurrentVelocity.magnitude > _minWalkSpeed;
        var current = _colorTimeLeft > 0 ? _colored : _normalFootsteps;
        SetPlaying(_normalFootsteps, walking && current == _normalFootsteps);
        SetPlaying(_acidFootsteps, walking && current == _acidFootsteps);
        SetPlaying(_bloodFootsteps, walking && current == _bloodFootsteps);
    }

    /// <summary>
    /// State changes only on a mismatch, so Play does not restart a system every frame.
    /// </summary>
    private static void SetPlaying(ParticleSystem footsteps, bool play)
    {
        if (play && !footsteps.isPlaying)
        {
            footsteps.Play();
        }
        else if (!play && footsteps.isPlaying)
        {
            footsteps.Stop();
        }
    }
}
