/*
 * Decides whether an article, a local file or a file group counts as audio. Articles and files are
 * matched by subject or name against the extensions BassController reports; articles also need a
 * Size of at least 51200. File groups are judged only by their own Audio type flag.
 */
namespace NntpApp.nntp.audio
{
    using System;
    using NntpApp.nntp;
    using NntpApp.util;
    using NntpApp.util.bass;

    public static class AudioPlayerUtil
    {
        public static bool IsAudioFile(Article article)
        {
            return article != null && article.Size >= 51200 && NntpUtil.IsAnyExtension(article.Subject.ToLower(), BassController.Instance.SupportedExtensions());
        }

        public static bool IsAudioFile(string file)
        {
            return file != null && FileUtil.IsAnyExtension(file, BassController.Instance.SupportedExtensions());
        }

        public static bool IsAudioFile(Filegroup filegroup)
        {
            return filegroup != null && filegroup.IsFilegroupType(Filegroup.NThreadTypeEnum.Audio);
        }
    }
}
