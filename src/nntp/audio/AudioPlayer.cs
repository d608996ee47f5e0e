using System;

namespace NntpApp.nntp.audio {
    /// <summary>
    /// Main audio player functionality.
    /// Controls all <see cref="AudioPlayerThread"/>.
    /// </summary>
    public sealed class AudioPlayer {
        /// <summary>
        /// Single shared player, so at most one AudioPlayerThread plays at a time.
        /// </summary>
        public static readonly AudioPlayer Instance = new AudioPlayer();

        /// <summary>
        /// Currently played audio.
        /// </summary>
        private AudioPlayerObject currentAudio = null;

        /// <summary>
        /// Audio player thread.
        /// </summary>
        private AudioPlayerThread thread = null;

        /// <summary>
        /// Plays the given audio.
        /// </summary>
        public void Play(AudioPlayerObject audio) {
            // A null argument works as a stop request, with status events sent.
            if (audio == null) {
                // stop playing
                Stop(true);
                return;
            }

            lock (this) {
                if (currentAudio != null) {
                    // Contains decides whether the same item, or one that contains the current
                    // item, was asked for. A different item replaces the current one without
                    // status events.
                    if (!audio.Contains(currentAudio)) {
                        // stop last song
                        Stop(false);
                    } else if (thread != null && thread.IsPaused()) {
                        // continue paused song
                        thread.Play();
                        return;
                    } else {
                        // restart song
                        Stop(false);
                    }
                }

                // assign new values
                currentAudio = audio;
                // A new thread is created for every start; stopped threads are never reused.
                thread = new AudioPlayerThread(audio);
                thread.Start();
            }
        }

        /// <summary>
        /// Stops the currently played song.
        /// </summary>
        public void Stop() {
            Stop(true);
        }

        /// <summary>
        /// Stops the currently played song.
        /// </summary>
        private void Stop(bool sendStatusEvents) {
            lock (this) {
                if (thread != null) {
                    thread.Stop(sendStatusEvents);
                    thread = null;
                }
                currentAudio = null;
            }
        }

        /// <summary>
        /// Checks if the given song is currently played, and stops it.
        /// </summary>
        /// <param name="audio"></param>
        public void Stop(AudioPlayerObject audio) {
            // Passing a parent stops playback of any of its contained items. The nested lock works
            // because Monitor locks are reentrant.
            lock (this) {
                if (audio != null && currentAudio != null && audio.Contains(currentAudio)) {
                    Stop();
                }
            }
        }

        /// <summary>
        /// Pauses playing of current audio.
        /// </summary>
        public void Pause() {
            lock (this) {
                if (thread != null) {
                    thread.Pause();
                }
            }
        }

        /// <summary>
        /// Continues playing of current audio.
        /// </summary>
        public void Continue() {
            lock (this) {
                if (thread != null) {
                    thread.Play();
                }
            }
        }

        /// <summary>
        /// Plays the given audio, or pause the current audio, if the given is already played.
        /// </summary>
        /// <returns>True, when the given audio is played, false when it is paused.</returns>
        public bool PlayOrPause(AudioPlayerObject audio) {
            lock (this) {
                // The check is not exact, so asking for a parent pauses a child that is playing.
                if (IsPlaying(audio, false)) {
                    Pause();
                    return false;
                }

                Play(audio);
                return true;
            }
        }

        /// <summary>
        /// Returns whether the given audio is currently played.
        /// </summary>
        /// <param name="audio">Audio to check.</param>
        /// <param name="exactMatch">True, when the given audio must exactly match, false matching parent is OK.</param>
        public bool IsPlaying(AudioPlayerObject audio, bool exactMatch) {
            // Checked without the lock first as a cheap exit, then checked again inside the lock
            // before thread is used.
            if (audio != null && currentAudio != null) {
                lock (this) {
                    if (audio != null && currentAudio != null && audio.Contains(currentAudio) && thread != null && thread.IsPlaying()) {
                        // With exactMatch, containment must hold in both directions, so a parent
                        // of the playing item no longer counts.
                        if (exactMatch && !currentAudio.Contains(audio)) {
                            return false;
                        }
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns whether the given audio is currently played but paused.
        /// </summary>
        /// <param name="audio">Audio to check.</param>
        /// <param name="exactMatch">True, when the given audio must exactly match, false matching parent is OK.</param>
        public bool IsPaused(AudioPlayerObject audio, bool exactMatch) {
            if (audio != null && currentAudio != null) {
                lock (this) {
                    if (audio != null && currentAudio != null && audio.Contains(currentAudio) && thread != null && thread.IsPaused()) {
                        if (exactMatch && !currentAudio.Contains(audio)) {
                            return false;
                        }
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Set playing position in current audio.
        /// </summary>
        public void Seek(double position) {
            lock (this) {
                if (thread != null) {
                    thread.Seek(position);
                }
            }
        }

        /// <summary>
        /// Returns whether anything is currently played.
        /// </summary>
        public bool IsPlaying() {
            if (thread != null) {
                lock (this) {
                    if (thread != null && thread.IsPlaying()) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Stops playing (if something is played) when the application is closed.
        /// </summary>
        public void Exit() {
            // Only an actively playing item triggers the wait. A paused thread is not stopped
            // here.
            if (IsPlaying()) {
                // just stop the device -> will throw suprious errors are player is unloaded otherwise
                Stop();

                // wait a while until audio is stopped -> waveOut device _must be closed_ until application exits.
                System.Threading.Thread.Sleep(AudioPlayerThread.FadeOutTimeStop);
            }
        }
    }
}
