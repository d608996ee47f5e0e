/*
 * Seven mode values set explicitly from 0 for NotReady to 6 for Unknown, so their integer values
 * are fixed.
 */
namespace NntpApp.util
{
    #region MCImode enum

    public enum MCIMode
    {
        NotReady = 0,
        Paused = 1,
        Playing = 2,
        Stopped = 3,
        Recording = 4,
        Seeking = 5,
        Unknown = 6
    }

    #endregion MCImode enum
    
}
