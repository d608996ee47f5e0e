/*
 * Plays one audio item on its own background thread through BASS. The thread opens the local file
 * if there is one; otherwise it streams the article through a URL served by the local video
 * server. Play, Pause and Stop only change a shared mode under a lock and pulse the monitor, and
 * the thread polls that mode every 300 ms to fade in, fade out, pause or resume. Once Stop is
 * reached the mode never changes again. On exit the thread may start the item returned by GetNext,
 * then stops and disposes the stream and removes its channel.
 */
using System;
using System.Threading;
using NntpApp.util.bass;
using NntpApp.nntp.video;
using NntpApp.util;

namespace NntpApp.nntp.audio
{
    public class AudioPlayerThread
    {
        private AudioPlayerObject audio;

        private bool started = false;

        /// <summary>
        /// Both flags are written by callers on other threads and read by the playback thread,
        /// which is why they are volatile.
        /// </summary>
        private volatile bool sendStatusEvents = true;
        private volatile bool continueNext = true;

        private enum Mode
        {
            Play,
            Pause,
            Stop
        }

        private Mode mode;

        private BassStream stream = null;
        /// <summary>
        /// True while the audio comes over the network. It controls whether UpdateStatus computes a
        /// download ratio, and it is read again once the stream exists.
        /// </summary>
        private bool isStreaming = true;
        private static readonly TimeSpan FadeInTimeStart = TimeSpan.FromSeconds(0.1);
        private static readonly TimeSpan FadeOutTimePause = TimeSpan.FromSeconds(0.4);
        private static readonly TimeSpan FadeInTimePause = TimeSpan.FromSeconds(0.4);
        public static readonly TimeSpan FadeOutTimeStop = TimeSpan.FromSeconds(0.75);

        /// <summary>
        /// The mode starts as Play, so the thread begins playing as soon as Start runs it.
        /// </summary>
        public AudioPlayerThread(AudioPlayerObject audio)
        {
            this.audio = audio;
            mode = Mode.Play;
        }

        public void Start()
        {
            lock (this)
            {
                // Only the first call starts a thread; later calls on the same instance do
                // nothing.
                if (!started)
                {
                    ThreadUtil.StartThread("AudioPlayerThread", Run);
                    started = true;
                }
            }
        }

        /// <summary>
        /// Clearing continueNext keeps the thread from starting the following item when it exits.
        /// Passing false for sendStatusEvents silences the status events that would otherwise be
        /// sent during shutdown.
        /// </summary>
        public void Stop(bool sendStatusEvents)
        {
            this.sendStatusEvents = sendStatusEvents;

            continueNext = false;

            SetMode(Mode.Stop);
        }

        public void Pause()
        {
            SetMode(Mode.Pause);
        }

        public void Play()
        {
            SetMode(Mode.Play);
        }

        public bool IsPaused()
        {
            return GetMode() == Mode.Pause;
        }
        
        public bool IsStopped()
        {
            return GetMode() == Mode.Stop;
        }

        public bool IsPlaying()
        {
            return GetMode() == Mode.Play;
        }

        private void SetMode(Mode mode)
        {
            bool fire = false;

            lock (this)
            {
                // Stop is terminal: once reached, no later Play or Pause can change the mode.
                // Setting the current mode again changes nothing and fires no event.
                if (mode != this.mode && this.mode != Mode.Stop) 
                {
                    this.mode = mode;
                    fire = true;
                    
                    // Wakes the playback thread from its 300 ms Monitor.Wait so it reacts to the
                    // new mode at once.
                    Monitor.PulseAll(this);
                }
            }

            // The event is raised after the lock is released. Handler exceptions are only logged,
            // so they never reach the caller.
            if (fire)
            {
                try
                {
                    AppEvents.FireAudioPlayerModeChanged(audio);
                }
                catch (Exception exc)
                {
                    AppLog.Log(exc);
                }
            }
        }

        private Mode GetMode()
        {
            Mode ret;
            lock (this)
            {
                ret = mode;
            }
            return ret;
        }

        /// <summary>
        /// relPosition is a fraction of the track length: for a 200 s track, 0.25 seeks to 50 s.
        /// The call does nothing before the stream exists, and any error is ignored.
        /// </summary>
        public void Seek(double relPosition)
        {
            try
            {
                lock (this)
                {
                    if (stream != null)
                    {
                        TimeSpan newPos = TimeSpan.FromSeconds(stream.GetLength().TotalSeconds * relPosition);

                        stream.SetPosition(newPos);
                    }
                }
            }
            catch
            {
            }
        }

        private void Run()
        {
            // When true, the finally block fades out over FadeOutTimeStop before stopping. It is
            // set only once playback has started, and it is cleared when the track ends by itself
            // or an exception occurs.
            bool stop = false;
            try
            {
                isStreaming = audio.IsStreaming();

                UpdateStatus();
                
                AppEvents.FireAudioPlayerModeChanged(audio);
                
                try
                {
                    BassController.Instance.Init();
                }
                catch
                {
                    // If BASS cannot initialise, no next item is attempted; the exception is
                    // rethrown and then logged by the outer catch.
                    continueNext = false;
                    throw;
                }
                
                string path = audio.GetFile();

                // A local file is preferred; the web-server URL is only used when there is no file
                // or it could not be opened.
                if (path != null)
                    stream = BassStream.CreateFile(path);

                if (stream == null)
                {
                    Article article = audio.GetArticle();

                    if (article != null)
                    {
                        int port = StartWebserver();
                        string url = FileStreamServlet.Instance.CreateURL(article, article.GetNewsgroup(null), null, null, port, "*", null);

                        stream = BassStream.CreateURL(url);
                    }
                }

                if (stream == null)
                {
                    // Returning here still runs the finally block, which sets Stop and may move on
                    // to the next item.
                    return;
                }

                isStreaming = audio.IsStreaming();

                BassController.Instance.AddChannel(stream);
                // The stream starts silent and ramps to full volume (1.0) over FadeInTimeStart.
                stream.SetVolume(0);
                stream.Play();
                stream.FadeIn(FadeInTimeStart, 1.0f);

                bool isPlaying = true;
                stop = true;

                // The loop ends when the application closes, the mode becomes Stop, or BASS
                // reports that the stream has finished.
                while (!AppEvents.ClosingApp)
                {
                    Mode mode = GetMode();

                    if (mode == Mode.Play)
                    {
                        // Resuming from a pause restarts the stream silently and fades it back in.
                        // FadeIn blocks this thread for the whole fade.
                        if (!isPlaying)
                        {
                            stream.SetVolume(0);
                            stream.Play();
                            UpdateStatus();
                            FadeIn(FadeInTimePause);

                            isPlaying = true;
                        }

                        lock (this)
                        {
                            UpdateStatus();
                            Monitor.Wait(this, 300);
                        }

                        BassActive active = stream.IsActive();
                        // The track reached its end. Skipping the fade-out and switching to Stop
                        // lets the finally block continue with the next item.
                        if (active == BassActive.Stopped)
                        {
                            stop = false;
                            SetMode(Mode.Stop);
                            break;
                        }
                    }
                    else if (mode == Mode.Pause)
                    {
                        if (isPlaying)
                        {
                            UpdateStatus();
                            // The fade-out finishes before Pause is called, because FadeOut sleeps
                            // for its duration.
                            FadeOut(FadeOutTimePause);
                            stream.Pause();
                            isPlaying = false;
                        }

                        lock (this)
                        {
                            UpdateStatus();
                            Monitor.Wait(this, 300);
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }
            catch (Exception exc)
            {
                stop = false;
                AppLog.Log(exc);
            }
            finally
            {
                // This runs on every exit path, so observers always see Stop even after an error
                // or an early return.
                SetMode(Mode.Stop);

                if (continueNext)
                {
                    AudioPlayerObject next = audio.GetNext();
                    if (next != null)
                    {
                        // Turning off events here means the UpdateStatus call below sends nothing
                        // once the next item has started.
                        sendStatusEvents = false;
                        AudioPlayer.Instance.Play(next);
                    }
                }

                UpdateStatus();

                if (stream != null)
                {
                    if (stop)
                        FadeOut(FadeOutTimeStop);
 
                    // Each cleanup step is wrapped separately, so a failure in one does not skip
                    // the others.
                    try
                    {
                        stream.Stop();
                    }
                    catch
                    {
                    }

                    try
                    {
                        stream.Dispose();
                    }
                    catch
                    {
                    }

                    try
                    {
                        BassController.Instance.RemoveChannel(stream);
                    }
                    catch
                    {
                    }

                    stream = null;
                }

            }
        }

        private int StartWebserver()
        {
            // Up to three start attempts are made; the port is returned even if every attempt
            // failed.
            for (int k = 0; k < 3; k++)
            {
                if (VideoServer.Instance.Start())
                    break;
            }

            return VideoServer.Instance.GetPort();
        }

        /// <summary>
        /// The thread sleeps for the full fade time, so callers resume only after the volume ramp
        /// has ended. A zero or negative duration does nothing.
        /// </summary>
        private void FadeOut(TimeSpan time)
        {
            try
            {
                if (stream != null && time.TotalMilliseconds > 0)
                {
                    stream.FadeOut(time);
                    System.Threading.Thread.Sleep(time);
                }
            }
            catch (Exception exc)
            {
                AppLog.Log(exc);
            }
        }

        private void FadeIn(TimeSpan time)
        {
            try
            {
                if (stream != null && time.TotalMilliseconds > 0)
                {
                    stream.FadeIn(time, 1.0f);
                    System.Threading.Thread.Sleep(time);
                }
            }
            catch (Exception exc)
            {
                AppLog.Log(exc);
            }
        }

        /// <summary>
        /// Builds a snapshot of mode, position, length and download progress and fires it as a
        /// status event, unless events were switched off.
        /// </summary>
        private void UpdateStatus()
        {
            if (sendStatusEvents)
            {
                AudioPlayerInfo info = new AudioPlayerInfo();
                info.Audio = audio;
                info.IsPlaying = mode == Mode.Play;
                info.IsPaused = mode == Mode.Pause;
                info.IsStopped = mode == Mode.Stop;

                // A local file counts as fully downloaded (1). A stream starts at 0 until the
                // ratio below is computed.
                info.DownloadedRatio = isStreaming ? 0 : 1;

                // Position and length are only queried once BASS is initialised. Any error,
                // including a stream that does not exist yet, leaves those fields at their
                // defaults.
                if (BassController.Instance.IsInitialized)
                {
                    try
                    {
                        info.Position = stream.GetPosition();
                    }
                    catch
                    {
                    }
                    try
                    {
                        info.Length = stream.GetLength();
                    }
                    catch
                    {
                    }
                    if (isStreaming)
                    {
                        try
                        {
                            long fileEnd = stream.GetFilePosition(BassFilePos.End);
                            long downloaded = stream.GetFilePosition(BassFilePos.Download);

                            // The ratio is the downloaded bytes over the file end, clamped to
                            // 0..1: 3 MB of 12 MB gives 0.25. An unknown end (0 or less) leaves it
                            // at 0.
                            if (fileEnd > 0)
                                info.DownloadedRatio = Math.Max(0.0, Math.Min(1.0, (double)downloaded / fileEnd));
                        }
                        catch
                        {
                        }
                    }
                }

                AppEvents.FireAudioPlayerStatusChanged(info);
            }
        }

    }
}
