/*
 * Decides whether a local file, or an article not yet downloaded, can be played. It checks the
 * extension against a VLC list first, then a media-player list. When not streaming, it also checks
 * a list of known media types, which must also be registered with the platform. Split-file
 * suffixes are removed before matching. For articles without a downloaded file, the type is
 * guessed from the subject text.
 */
using NntpApp.util;
using NntpApp.nntp.rar;

namespace NntpApp.nntp.audio
{
    public static class Player
    {
        /// <summary>
        /// The order matters to FindTypeForArticle, which returns the first entry found in a
        /// subject. For example, ".mpeg" comes before ".mpe", so a "clip.mpeg" subject yields
        /// ".mpeg".
        /// </summary>
        private static string[] KnownTypes = 
        { 
            ".mp3", ".wma", ".wmv", ".wmp", ".wav", ".avi", ".asf", // 0-6
            ".mpg", ".mpeg", ".mpe", ".mov", ".mp4", ".flac", ".ogg", // 7-13
            ".bin", ".aac", ".vob" // 14-16
        };


        public static bool CanPlayFile(string file)
        {
            return CanPlayFile(file, false);
        }

        /// <summary>
        /// Both player checks are always called with streaming false. So streaming only decides
        /// whether the platform-registration fallback is tried. A null file reports false.
        /// </summary>
        public static bool CanPlayFile(string file, bool streaming)
        {
            if (file == null)
            {
                return false;
            }
            if (SupportedByVLCPlayer(file, false))
            {
                return true;
            }
            else if (SupportedByMediaPlayer(file, false))
            {
                return true;
            }
            else if (!streaming && SupportedByOther(file))
            {
                return true;
            }
            return false;
        }

        public static bool CanStreamArticle(Article article)
        {
            return CanStreamArticle(article, null);
        }

        /// <summary>
        /// The downloaded file takes priority, then the given filename, then a type guessed from
        /// the subject. The guessed value is a bare extension, which still matches the suffix tests
        /// in CanPlayFile.
        /// </summary>
        public static bool CanStreamArticle(Article article, string filename)
        {
            if (article == null)
            {
                return false;
            }
            string file = article.DownloadFile;
            if (file != null)
            {
                return CanPlayFile(file, true);
            }
            else if (filename != null)
            {
                return CanPlayFile(filename, true);
            }
            else
            {
                file = FindTypeForArticle(article);
                return file != null && CanPlayFile(file, true);
            }
        }

        public static bool SupportedByMediaPlayer(string file, bool streaming)
        {
            file = file.ToLower();
            
            // Only a ".001" suffix is stripped here, so "movie.avi.001" is matched as "movie.avi".
            // Other split numbers keep their suffix.
            if (file.EndsWith(".001"))
            {
                file = RemoveSplitExtension(file);
            }
            if (file.EndsWith(".mp3") || 
                file.EndsWith(".wma") || file.EndsWith(".wmv") ||
                file.EndsWith(".wm") || file.EndsWith(".wmp") ||
                file.EndsWith(".wav") || (file.EndsWith(".avi") && !streaming) ||
                file.EndsWith(".asf"))
            {
                return true;
            }
            return false; 
        }

        public static bool SupportedByVLCPlayer(string file, bool streaming)
        {
            file = file.ToLower();

            // Unlike the media-player check, any name JoinFileUtil treats as a split file is
            // stripped. The streaming argument plays no part in this list.
            file = RemoveSplitExtension(file);
            if (file.EndsWith(".mp3") ||
                file.EndsWith(".wma") || file.EndsWith(".wmv") ||
                file.EndsWith(".wm") || file.EndsWith(".wmp") ||
                file.EndsWith(".wav") ||
                file.EndsWith(".avi") || 
                file.EndsWith(".asf") ||
                file.EndsWith(".mpg") ||
                file.EndsWith(".mpeg") || 
                file.EndsWith(".mpe") ||
                file.EndsWith(".divx") ||
                file.EndsWith(".mp4") ||
                file.EndsWith(".flac") ||
                file.EndsWith(".ogg") ) 
            {
                return true;
            }
            if (file.EndsWith(".bin") || 
                file.EndsWith(".vob"))
            {
                return true;
            }
            if (file.EndsWith(".aac"))
            {
                return true;
            }
            return false; 
        }

        private static string RemoveSplitExtension(string filename)
        {
            if (JoinFileUtil.IsSplitFile(filename))
            {
                // This drops the last four characters, a dot plus three digits. For example,
                // "song.mp3.002" becomes "song.mp3".
                filename = filename.Substring(0, filename.Length - ".XXX".Length);
            }
            return filename;
        }

        private static bool IsMediaFile(string file)
        {
            file = file.ToLower();

            foreach (string type in KnownTypes)
            {
                if (file.EndsWith(type))
                {
                    return true;
                }
            }
            return false;
        }

        public static string FindTypeForArticle(Article article)
        {
            // Articles under 10 KiB are never treated as playable media. The first KnownTypes
            // entry found anywhere in the lowercased subject is taken, even in the middle of a
            // word.
            if (article.Size < 10 * 1024)
            {
                return null;
            }
            string subject = article.Subject.ToLower();
            foreach (string type in KnownTypes)
            {
                if (subject.IndexOf(type) != -1)
                {
                    return type;
                }
            }
            return null;
        }

        /// <summary>
        /// The file must end with a KnownTypes extension. The platform must also report that
        /// extension as registered, so the answer can vary between machines.
        /// </summary>
        public static bool SupportedByOther(string file)
        {
            if (!IsMediaFile(file))
            {
                return false;
            }
            return PlatformSpecific.Instance.IsFileTypeRegistered(
                FileNameUtil.GetExtension(file));
        }
    }
}
