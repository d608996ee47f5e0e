/*
 * Declares the delegate types behind the application's events; each fixes what a handler receives,
 * such as a group, a path, a filegroup, a download task or a status, and many take no arguments at
 * all.
 */
using System;
using NntpApp.nntp.audio;
using NntpApp.nntp.server;
using NntpApp.task;

namespace NntpApp.nntp
{
	// Delegates of the AppEvents events
	public delegate void GroupSelectedHandler(Newsgroup group);
	public delegate void GroupUnselectedHandler();
	public delegate void FileDownloadedHandler(String path);
	public delegate void ThreadSelectedHandler(String groupName, Filegroup thread);
	/// <summary>
	/// Takes the same group name and filegroup as ThreadSelectedHandler, plus the ThreadAnalyser
	/// that goes with that thread.
	/// </summary>
	public delegate void ThreadSelectedInfoHandler(String groupName, Filegroup thread, ThreadAnalyser info);
	public delegate void ThreadUpdatedHandler(String threadID);
	public delegate void QueueUpdatedHandler();
	public delegate void StatusChangedHandler();
	public delegate void ServerListChangedHandler();
	public delegate void SubscribedChangedHandler();
	public delegate void FailedDownloadHandler(TaskDownload task);
	public delegate void HeaderDownloadChangedHandler();
	public delegate void ConfigChangedHandler();
	public delegate void FileDeletedHandler(String path);
	public delegate void ClientUpdatedHandler(String newsgroup);
	public delegate void GroupCategoriesChangedHandler();
	public delegate void DownloadFolderChangedHandler();
	public delegate void AccountChangedHandler();
	public delegate void PauseChangedHandler(bool pause);
	public delegate void FlatrateChangedHandler();
	public delegate void PartnerInfoChangedHandler();
	public delegate void WebserverSettingsChangedHandler();
	/// <summary>
	/// Hands over the account status together with the bytes left and the canRename flag, so a
	/// handler gets everything in one call.
	/// </summary>
	public delegate void AccountStatusChangedHandler(AccountStatusEnum status, long bytesLeft, bool canRename);
	public delegate void AudioPlayerModeChangedHandler(AudioPlayerObject audio);
	public delegate void AudioPlayerStatusChangedHandler(AudioPlayerInfo info);
	public delegate void AppStatusChangedHandler(Object sender, String text);
	public delegate void AppError(Exception e);
	/// <summary>
	/// Handlers answer through the out parameters, so each handler must assign both server and
	/// port; when several handlers are subscribed, the caller gets the values from the last one
	/// invoked.
	/// </summary>
	public delegate void GetRpcServerForTypeHandler(RpcClient.ServerType type, out string server, out int port);
	public delegate void RpcServerConnectFailedHandler(String server, int port);
}
