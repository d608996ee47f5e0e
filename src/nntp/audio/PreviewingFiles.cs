namespace NntpApp.nntp.audio
{
    /// <summary>
    /// Counts the previews (streams, video windows) that are reading files at the moment.
    /// </summary>
    public class PreviewingFiles
    {
        public static readonly PreviewingFiles Instance = new PreviewingFiles();
        private int count;

        public void Enter()
        {
            System.Threading.Interlocked.Increment(ref count);
        }

        public void Leave()
        {
            System.Threading.Interlocked.Decrement(ref count);
        }
    }
}
