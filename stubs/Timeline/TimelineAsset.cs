// Stand-in for Unity's Timeline package: a blank timeline (no tracks) whose length is its fixed
// duration when durationMode is FixedLength, else 0.
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public class TimelineAsset : PlayableAsset
    {
        public enum DurationMode { BasedOnClips, FixedLength }

        [SerializeField] DurationMode _durationMode;
        [SerializeField] double _fixedDuration;

        public DurationMode durationMode { get => _durationMode; set => _durationMode = value; }
        public double fixedDuration { get => _fixedDuration; set => _fixedDuration = value; }
        public override double duration => _durationMode == DurationMode.FixedLength ? _fixedDuration : 0;
    }
}
