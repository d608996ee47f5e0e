using System;
using System.Threading;
using NntpApp.nntp.proxy;
using NntpApp.util;

namespace NntpApp.nntp.server {
    /// <summary>
    /// Status class that holds the current status message.
    /// </summary>
    public class ServerStatus {
        /// <summary>
        /// Building the instance starts a background thread that runs for the rest of the process
        /// lifetime and never stops.
        /// </summary>
        public static readonly ServerStatus Instance = new ServerStatus();
        static XResource resources = new XResource("StatusBar");

        /// <summary>
        /// Last obtained statistics.
        /// </summary>
        private Statistics statistics = new Statistics();

        /// <summary>
        /// Last update.
        /// </summary>
        private DateTime oldTime = DateTime.Now;

        /// <summary>
        /// Last update of normal bytes.
        /// </summary>
        private long lastBytesNormal = 0;

        /// <summary>
        /// Last update of flatrate bytes.
        /// </summary>
        private long lastBytesFlat = 0;

        /// <summary>
        /// Old bytes.
        /// </summary>
        private long oldBytes = 0;

        /// <summary>
        /// Last obtained speed.
        /// </summary>
        private double lastSpeed = 0;

        /// <summary>
        /// Average speed.
        /// </summary>
        private double avgSpeed = 0;

        /// <summary>
        /// Last percent.
        /// </summary>
        private int windowPercent = -1;

        /// <summary>
        /// Window start (bytes on server).
        /// </summary>
        private long windowBytesStarted = 0;

        /// <summary>
        /// Window end (bytes on server).
        /// </summary>
        private long windowBytesFinished = 0;

        /// <summary>
        /// Current account status.
        /// </summary>
        private string accountStatus = null;

        /// <summary>
        /// Hide constructor.
        /// </summary>
        private ServerStatus() {
            try {
                // The first update runs synchronously, so statistics are filled before the first
                // read.
                Update();
            } catch (Exception e) {
                AppLog.Log(e);
            }
            ThreadUtil.StartThread("Status", delegate() {
                                                while (true) {
                                                    System.Threading.Thread.Sleep(1000);
                                                    try {
                                                        // Updates run about once a second. A failing update
                                                        // is logged and the loop goes on.
                                                        Update();
                                                    } catch (Exception e) {
                                                        AppLog.Log(e);
                                                    }
                                                }
                                            }
            );
        }

        /// <summary>
        /// Initialize (forces creation of the instance).
        /// </summary>
        public void Init() {
            // just needed to call the static constructor
        }

        /// <summary>
        /// Update status.
        /// </summary>
        private void Update() {
            Statistics stats = new Statistics();

            // obtain statistics

            // extra bytes for statistics
            long totalBytesNormal = NntpProtocol.GetBytesReceived(true, false);
            long totalBytesFlat = NntpProtocol.GetBytesReceived(false, true);

            // The flatrate share is taken from this interval's deltas only, not from the totals.
            long bytesNormal = totalBytesNormal - lastBytesNormal;
            long bytesFlat = totalBytesFlat - lastBytesFlat;
            double flatrateRatio = 0;
            if (bytesFlat + bytesNormal > 0) {
                flatrateRatio = bytesFlat / (double)(bytesFlat + bytesNormal);
            }
            stats.FlatrateRatio = flatrateRatio;
            lastBytesNormal = totalBytesNormal;
            lastBytesFlat = totalBytesFlat;


            stats.BytesReceived = SpeedLimitController.Instance.GetTotalBytes();


            // speed
            int bytesFinished = (int)(stats.BytesReceived - oldBytes);
            oldBytes = stats.BytesReceived;

            DateTime now = DateTime.Now;
            double secs = (now - oldTime).TotalSeconds;

            double speed = 0;
            // Intervals shorter than 10 ms give a speed of 0, which avoids dividing by a near-zero
            // time.
            if (secs >= 0.01) {
                if (bytesFinished <= 0) {
                    speed = 0;
                } else {
                    // Each new sample is averaged with the previous value. Steady 100000 B/s from
                    // 0 gives 50000, then 75000, and so on.
                    speed = (lastSpeed + bytesFinished / secs) / 2;
                }
            }
            lastSpeed = speed;

            // text and color
            if (AppEvents.IsPaused) {
                stats.SpeedText = resources["pause"];
            } else {
                // Bytes per second divided by 125 gives kbit/s, and by 1000 gives kbyte/s. For
                // example, 250000 B/s shows "2000 kbit/s (250 kbyte/s)".
                stats.SpeedText = (int)(speed / 125) + " kbit/s (" + (int)(speed / 1000) + " kbyte/s)";
            }

            oldTime = now;


            // color
            stats.SpeedColor = XColor.Black;
            if (AppEvents.IsPaused) {
                stats.SpeedColor = XColor.DarkBlue;
            } else if (SpeedLimitController.Instance.IsEnabled()) {
                stats.SpeedColor = XColor.DarkRed;
            } else if (speed > 5000 && flatrateRatio >= 0.25) {
                stats.SpeedColor = XColor.DarkGreen;
            } else if (speed <= 5000 && AppConfig.Instance.GetFlatrateActivated()) {
                stats.SpeedColor = XColor.DarkGreen;
            }


            // time left
            long sizeLeft = DownloadProgress.GetSizeLeft();
            if (sizeLeft < 0) {
                sizeLeft = 0;
            }
            stats.SizeLeft = sizeLeft;
            // Below 1500 B/s the average and TimeLeftText keep their previous values, so the shown
            // remaining time stays as it was.
            if (speed > 1500) {
                // average speed
                double alpha = 0.1d;
                // Exponential average with weight 0.1 for the new sample. It starts at 0, so early
                // estimates run high.
                avgSpeed = (1d - alpha) * avgSpeed + (speed * alpha);

                // time left
                int timeLeft = (int)(1 / avgSpeed * sizeLeft);
                if (timeLeft > 0) {
                    if (timeLeft < 60) {
                        stats.TimeLeftText = Plural(timeLeft, "time_sec", "time_secs");
                    } else if (timeLeft < 60 * 60) {
                        stats.TimeLeftText = Plural(timeLeft / 60, "time_min", "time_mins");
                    } else {
                        // Hours, then the minutes that remain. For example, 3720 s gives 1 hour, 2
                        // min.
                        stats.TimeLeftText = Plural(timeLeft / 60 / 60, "time_hour", "time_hours") + ", " + (timeLeft / 60 % 60) + " " + resources["time_min_short"];
                    }
                } else {
                    stats.TimeLeftText = null;
                }
            }

            // speed
            stats.Speed = speed;

            // progress percent
            stats.ProgressPercent = GetProgressPercent(stats);

            // account status
            stats.AccountStatus = accountStatus;

            // save statistics
            statistics = stats;
        }

        /// <summary>
        /// Sets the account status message.
        /// </summary>
        public void SetAccountStatus(string accountStatus) {
            this.accountStatus = accountStatus;
        }

        /// <summary>
        /// The latest statistics obtained.
        /// </summary>
        public Statistics GetStatistics() {
            return statistics;
        }

        /// <summary>
        /// Plural.
        /// </summary>
        private static String Plural(int num, String single, String multi) {
            // Only exactly 1 takes the singular key; 0 uses the plural key.
            return num + " " + resources.GetString(num == 1 ? single : multi);
        }

        /// <summary>
        /// Latest statistics.
        /// </summary>
        public class Statistics {
            /// <summary>
            /// Ratio of bytes that were downloaded via flatrate (0..1).
            /// </summary>
            public double FlatrateRatio = 0;

            /// <summary>
            /// Bytes received.
            /// </summary>
            public long BytesReceived = 0;

            /// <summary>
            /// Size left.
            /// </summary>
            public long SizeLeft = 0;

            /// <summary>
            /// Speed in bytes per second.
            /// </summary>
            public double Speed = 0;

            /// <summary>
            /// Speed text.
            /// </summary>
            public string SpeedText = null;

            /// <summary>
            /// Speed color.
            /// </summary>
            public XColor SpeedColor = XColor.Black;

            /// <summary>
            /// Time left.
            /// </summary>
            public string TimeLeftText = null;

            /// <summary>
            /// Percent of progress window.
            /// </summary>
            public int ProgressPercent = -1;

            /// <summary>
            /// Account status.
            /// </summary>
            public string AccountStatus = null;
        }

        /// <summary>
        /// Computes the progress window in percent.
        /// 
        /// The window is started as soon as less than 10 MB are left.
        /// </summary>
        private int GetProgressPercent(Statistics stats) {
            // compute percent values

            int percent;

            // This method keeps state between calls: the window bounds carry over, and
            // windowPercent decides when a new window starts.
            long sizeLeft = stats.SizeLeft;
            long bytesFinished = stats.BytesReceived;
            if (AppEvents.IsPaused || stats.Speed <= 0) {
                // Pause or no downloads in progress -> do not reset window, so we can
                // continue with work later on.
                percent = -1;
            } else if (sizeLeft <= 10000000L && windowPercent == -1) {
                // This is the first update that is near finish.
                // We should start the progress window now.

                percent = 0;
                windowBytesStarted = bytesFinished;
                windowBytesFinished = bytesFinished + sizeLeft;
            } else if (sizeLeft <= 0) {
                // No bytes left.

                percent = -1; // let progressbar get invisible instead of 100%
                windowBytesStarted = bytesFinished;
                windowBytesFinished = bytesFinished;
            } else {
                // Update the current window

                windowBytesStarted = Math.Min(windowBytesStarted, bytesFinished);
                windowBytesFinished = bytesFinished + sizeLeft;
                if (windowBytesFinished > windowBytesStarted) {
                    // Example: window from 0 to 10 MB with 4 MB received gives 40. The result is
                    // capped at 99, so 100 never shows.
                    percent = (int)Math.Round((bytesFinished - windowBytesStarted) * 100 / ((double)(windowBytesFinished - windowBytesStarted)));
                    percent = Math.Max(0, percent);
                    percent = Math.Min(99, percent);
                } else {
                    percent = -1;
                }
            }

            if (percent != windowPercent) {
                windowPercent = percent;
            }

            // 0% represents "newly created progress bar" -> takes away 1% value
            if (percent == 0) {
                // Any 0 becomes -1, which hides the bar. A real 0 % step is never shown.
                percent = -1;
            }

            return percent;
        }
    }
}
