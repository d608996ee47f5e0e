using System;

namespace NntpApp.nntp.audio {
    /// <summary>
    /// The player's status, sent with AppEvents.AudioPlayerStatusChanged.
    /// </summary>
    public class AudioPlayerInfo {
        public AudioPlayerObject Audio;
        public bool IsPlaying;
        public bool IsPaused;
        public bool IsStopped;
        /// <summary>
        /// 0..1, the part of a streamed file that has arrived; 1 for local files.
        /// </summary>
        public double DownloadedRatio;
        public TimeSpan Position;
        public TimeSpan Length;
    }
}
