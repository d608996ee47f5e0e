/*
 * Adds a fixed, unresizable, unmovable 20-pixel "audio" column to tables of articles, file paths
 * or filegroups. The column shows each row's play or pause state and toggles playback on click.
 * Icon getters ask the shared AudioPlayer about each row. Click handlers build an
 * AudioPlayerObject and pass it to ClickPlay. ClickPlay uses the static lastAudio and lastClicked
 * fields to ignore repeated clicks on the same audio within half a second.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using NntpApp.controls;
using NntpApp.util;

namespace NntpApp.nntp.audio {

    public static class AudioPlayerUtilWindows {
        private static DateTime lastClicked = DateTime.MinValue;
        private static AudioPlayerObject lastAudio = null;

        public static void AddColumn(Table<Article> table) {
            Table<Article>.Column column = _AddColumn(table, true);
            Table<Article>.ImageElement image = column.AddImage(article => GetIconArticle(article), 16);
            image.Clicked = (article, index, col) => {
                if (article != null && AppCommandsWindows.Instance.CheckAccountConfigured() && AudioPlayerUtil.IsAudioFile(article)) {
                    // The playlist is a new list copied from the table's current rows. Clicks on
                    // articles and filegroups also require a configured account; clicks on file
                    // paths do not.
                    ClickPlay(AudioPlayerObject.FromArticle(article, new List<Article>(table.Items)));
                }
            };
            image.DoubleClicked = (article, index, col) => { };
        }

        public static void AddColumnFile(Table<string> table) {
            Table<string>.Column column = _AddColumn(table, false);
            Table<string>.ImageElement image = column.AddImage(file => GetIconFile(file), 16);
            image.Clicked = (file, index, col) => {
                if (file != null && AudioPlayerUtil.IsAudioFile(file)) {
                    ClickPlay(AudioPlayerObject.FromFile(file, new List<string>(table.Items)));
                }
            };
            image.DoubleClicked = (file, index, col) => { };
        }

        public static void AddColumnFilegroup(Table<Filegroup> table) {
            Table<Filegroup>.Column column = _AddColumn(table, true);
            Table<Filegroup>.ImageElement image = column.AddImage(filegroup => GetIconFilegroup(filegroup), 16);
            image.Clicked = (filegroup, index, col) => {
                if (filegroup != null && AppCommandsWindows.Instance.CheckAccountConfigured() && AudioPlayerUtil.IsAudioFile(filegroup)) {
                    // Unlike articles and files, a filegroup is played without a list of
                    // neighbouring rows.
                    ClickPlay(AudioPlayerObject.FromFilegroup(filegroup));
                }
            };
            image.DoubleClicked = (filegroup, index, col) => { };
        }

        private static Table<T>.Column _AddColumn<T>(Table<T> table, bool canSort) {
            // The 20-pixel width leaves room for the 16-pixel icon.
            Table<T>.Column column = table.AddColumn("audio", "", 20);
            column.CanResize = false;
            column.CanMove = false;
            column.CanSort = canSort;
            return column;
        }

        private static void ClickPlay(AudioPlayerObject audioObj) {
            if (audioObj != null && !CheckRecentlyClicked(audioObj)) {
                AudioPlayer.Instance.PlayOrPause(audioObj);
            }
        }

        private static bool CheckRecentlyClicked(AudioPlayerObject audio) {
            // A click counts as a repeat only when the new object contains the last one and the
            // previous click was under 0.5 s ago. Example: a click at 0 s plays. A click at 0.3 s
            // is ignored and moves lastClicked to 0.3 s, so a third click at 0.7 s (0.4 s later)
            // is ignored too.
            if (audio != null && lastAudio != null && audio.Contains(lastAudio) && lastClicked != DateTime.MinValue) {
                if ((DateTime.Now - lastClicked).TotalSeconds < 0.5) {
                    lastClicked = DateTime.Now;
                    return true;
                }
            }
            // A different item, or a click 0.5 s or more after the last one, is recorded and
            // allowed to reach PlayOrPause.
            lastAudio = audio;
            lastClicked = DateTime.Now;
            return false;
        }

        public static ImageObject GetIconArticle(Article article) {
            if (AudioPlayerUtil.IsAudioFile(article)) {
                return _GetIcon(AudioPlayerObject.FromArticle(article));
            }
            return null;
        }

        public static ImageObject GetIconFile(string file) {
            if (AudioPlayerUtil.IsAudioFile(file)) {
                return _GetIcon(AudioPlayerObject.FromFile(file));
            }
            return null;
        }

        public static ImageObject GetIconFilegroup(Filegroup filegroup) {
            if (AudioPlayerUtil.IsAudioFile(filegroup)) {
                return _GetIcon(AudioPlayerObject.FromFilegroup(filegroup));
            }
            return null;
        }

        /// <summary>
        /// Playing is checked before paused, and any other state shows the plain play icon.
        /// Non-audio rows get null from the callers above, so their cell stays empty.
        /// </summary>
        private static ImageObject _GetIcon(AudioPlayerObject audio) {
            if (audio != null) {
                if (AudioPlayer.Instance.IsPlaying(audio, false)) {
                    return Images.ControlPlayActive;
                }
                if (AudioPlayer.Instance.IsPaused(audio, false)) {
                    return Images.ControlPauseActive;
                }
                return Images.ControlPlay;
            }
            return null;
        }
    }

}
