// Stand-in for Unity's Timeline package (with the Director module's PlayableDirector): the
// director plays its asset on scaled time; Play fires played, Stop or reaching the end fires stopped.
using System;

namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing }

    public abstract class PlayableAsset : ScriptableObject
    {
        public virtual double duration => 0;
    }

    public class PlayableDirector : Behaviour
    {
        [SerializeField] PlayableAsset _playableAsset;
        [SerializeField] bool _playOnAwake = true;
        PlayState _state;
        double _time;
        bool _woken;

        public event Action<PlayableDirector> played;
        public event Action<PlayableDirector> stopped;

        public PlayableAsset playableAsset { get => _playableAsset; set => _playableAsset = value; }
        public bool playOnAwake { get => _playOnAwake; set => _playOnAwake = value; }
        public PlayState state => _state;
        public double time { get => _time; set => _time = value; }
        public double duration => _playableAsset ? _playableAsset.duration : 0;

        public void Play()
        {
            if (!_playableAsset || _state == PlayState.Playing) return;
            _state = PlayState.Playing;
            played?.Invoke(this);
        }

        // As in Unity, a stopped director reads Paused and starts again from time 0.
        public void Stop()
        {
            if (_state != PlayState.Playing) return;
            _state = PlayState.Paused;
            _time = 0;
            stopped?.Invoke(this);
        }

        // A blank timeline has nothing to apply at the current time.
        public void Evaluate() { }

        internal override void OnEngineEnable()
        {
            if (_woken) return;
            _woken = true;
            if (_playOnAwake) Play();
        }

        internal override void EngineLateUpdate()
        {
            if (_state != PlayState.Playing) return;
            _time += Time.deltaTime;
            if (_time >= duration) Stop();
        }
    }
}
