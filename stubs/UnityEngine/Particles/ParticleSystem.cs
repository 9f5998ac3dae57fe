// Stand-in for Unity's engine API (UnityEngine): ParticleSystem as state (no particles are simulated). It plays for
// `duration` seconds of Time.time times playbackSpeed (forever if it loops); its particles stay alive startLifetime
// seconds longer, or after a Stop or Emit. playOnAwake plays it each time it is enabled; disabling stops and clears it.
// The host sets duration/loop/playOnAwake/startLifetime through `main`, as in Unity (defaults as Unity: 5 s, looping, playOnAwake, 5 s).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        [SerializeField] float _duration = 5, _startLifetime = 5, _startSize = 1, _playbackSpeed = 1;
        [SerializeField] bool _loop = true, _playOnAwake = true, _emissionEnabled = true;
        [SerializeField] MinMaxCurve _rate = 10;
        [SerializeField] Mesh _shapeMesh;
        [NonSerialized] bool _on, _paused;
        [NonSerialized] float _t0, _since, _aliveUntil;

        public uint randomSeed { get; set; }
        public float duration => _duration;
        public float startLifetime { get => _startLifetime; set => _startLifetime = value; }
        public float startSize { get => _startSize; set => _startSize = value; }
        public float playbackSpeed { get => _playbackSpeed; set { _t0 = Elapsed; _since = Time.time; _playbackSpeed = value; } }
        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);

        float Elapsed => _on ? _t0 + (Time.time - _since) * _playbackSpeed : _t0;
        public bool isPlaying => _on && (_loop || Elapsed < _duration);
        bool Alive => isPlaying || Time.time < _aliveUntil || _on && Elapsed < _duration + _startLifetime;

        IEnumerable<ParticleSystem> Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };

        public void Play(bool withChildren = true)
        {
            foreach (var p in Systems(withChildren))
            {
                if (p.isPlaying) continue;
                if (!p._paused) p._t0 = 0;
                p._since = Time.time;
                p._on = true;
                p._paused = false;
            }
        }

        public void Stop(bool withChildren = true)
        {
            foreach (var p in Systems(withChildren))
            {
                if (p._on) p._aliveUntil = Math.Max(p._aliveUntil, Time.time + Math.Min(p._startLifetime, p._loop ? p._startLifetime : p._duration + p._startLifetime - p.Elapsed));
                p._on = p._paused = false;
                p._t0 = 0;
            }
        }

        public void Clear(bool withChildren = true)
        {
            foreach (var p in Systems(withChildren))
            {
                p._aliveUntil = 0;
                if (!p.isPlaying) p._on = false;
            }
        }

        public bool IsAlive(bool withChildren = true)
        {
            foreach (var p in Systems(withChildren)) if (p.Alive) return true;
            return false;
        }

        public void Emit(int count) { if (count > 0) _aliveUntil = Math.Max(_aliveUntil, Time.time + _startLifetime); }

        // Restarts (or goes on from its time), advances by t and pauses, as Unity does; Play goes on from there.
        public void Simulate(float t, bool withChildren = true, bool restart = true)
        {
            foreach (var p in Systems(withChildren))
            {
                p._t0 = (restart ? 0 : p.Elapsed) + t;
                p._on = false;
                p._paused = true;
                p._aliveUntil = 0;
            }
        }

        void OnEnable() { if (_playOnAwake) Play(false); }
        void OnDisable() { _on = _paused = false; _t0 = _aliveUntil = 0; }

        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MainModule
        {
            readonly ParticleSystem _ps;
            internal MainModule(ParticleSystem ps) { _ps = ps; }
            public float duration { get => _ps._duration; set => _ps._duration = value; }
            public bool loop { get => _ps._loop; set => _ps._loop = value; }
            public bool playOnAwake { get => _ps._playOnAwake; set => _ps._playOnAwake = value; }
            public MinMaxCurve startLifetime { get => _ps._startLifetime; set => _ps._startLifetime = value.constant; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem _ps;
            internal EmissionModule(ParticleSystem ps) { _ps = ps; }
            public bool enabled { get => _ps._emissionEnabled; set => _ps._emissionEnabled = value; }
            public MinMaxCurve rate { get => _ps._rate; set => _ps._rate = value; }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem _ps;
            internal ShapeModule(ParticleSystem ps) { _ps = ps; }
            public Mesh mesh { get => _ps._shapeMesh; set => _ps._shapeMesh = value; }
        }
    }
}
