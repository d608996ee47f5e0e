using System;
using System.IO;
using System.Threading;
using NntpApp.util;
using NntpApp.nntp.server;

namespace NntpApp.nntp.chat {
	/// <summary>
	/// Receives a file another chat user sends to us. Created when the PrivateFile message
	/// arrives; the constructor starts the receive thread, which asks the server for the waiting
	/// transfer, reports it through SetFileInfo and waits until SetAccept or DoCancel.
	/// </summary>
	public class ChatFileReceiver {
		public class FileInfo {
			public string User;
			public string Filename;
			public long Size;
		}
		public class Status {
			public string Message;
			public bool Error;
			public int Percent;
			public bool Finished;
		}

		private static readonly XResource resources = new XResource("Chat Receive File");

		protected volatile bool cancel;
		private volatile string acceptPath;
		private int percent;

		public ChatFileReceiver() {
			ThreadUtil.StartThread("ChatReceiveFile", Run);
		}
		public void DoCancel() {
			cancel = true;
		}
		public void SetAccept(string path) {
			acceptPath = path;
		}
		protected virtual void SetFileInfo(FileInfo fileInfo) {}
		protected virtual void SetStatus(Status status) {}

		/// <summary>
		/// The server sends (true, data)* false after we accept; a refusal or cancel ends the call.
		/// </summary>
		private void Run() {
			Program.SetLanguage();
			string path = null;
			try {
				using(RpcClient rpc = RpcClient.Chat()) {
					rpc.Call("chat_receive_file", false);
					rpc.str.SendLong(Settings.ChatRoomID);
					rpc.CheckError();
					if(!rpc.str.GetBool()) {
						Report(resources.GetString("err_notfound"), true, 0, true);
						return;
					}
					FileInfo info = new FileInfo();
					info.User = rpc.str.GetString();
					info.Filename = rpc.str.GetString();
					info.Size = rpc.str.GetLong();
					SetFileInfo(info);
					while(acceptPath == null && !cancel) {
						Thread.Sleep(200);
					}
					path = acceptPath;
					rpc.str.SendBool(!cancel);
					rpc.str.Flush();
					if(cancel) {
						Report(resources.GetString("err_cancel"), true, 0, true);
						return;
					}
					long received = 0;
					using(FileStream file = File.Create(path)) {
						while(!cancel && rpc.str.GetBool()) {
							byte[] data = rpc.str.GetByteArray(1024 * 1024);
							file.Write(data, 0, data.Length);
							received += data.Length;
							Report(resources.GetString("status_receive"), false, info.Size > 0 ? (int)(received * 100 / info.Size) : 100, false);
						}
					}
					if(cancel || received < info.Size) {
						File.Delete(path);
						Report(resources.GetString("err_cancel"), true, percent, true);
					}
					else {
						Report(resources.GetString("status_finished"), false, 100, true);
					}
				}
			}
			catch(Exception e) {
				AppLog.Log("Receive file", e);
				try {
					if(path != null) File.Delete(path);
				}
				catch(Exception) {}
				Report(e.Message, true, percent, true);
			}
		}

		private void Report(string message, bool error, int percent, bool finished) {
			this.percent = percent;
			Status status = new Status();
			status.Message = message;
			status.Error = error;
			status.Percent = percent;
			status.Finished = finished;
			SetStatus(status);
		}
	}
}
