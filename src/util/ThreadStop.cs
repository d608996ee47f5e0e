namespace NntpApp.util {
/// <summary>
/// Asks a thread started by ThreadUtil to stop.
/// </summary>
public delegate void ThreadStop();
}
