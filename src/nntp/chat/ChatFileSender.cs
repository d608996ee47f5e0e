/*
 * Sends a local file to another chat user over an RPC connection to the chat server and reports
 * progress as Status snapshots. Run reads the file size, connects, announces the transfer and then
 * loops on status codes from the server. Error codes end the run, Send asks for a batch of chunks
 * of a given size, and Cancel ends it, counting as success when every byte was sent. Each change
 * of message, error flag or percent, and the final finish, builds a new Status and passes it to
 * the virtual SetStatus for subclasses to display.
 */
using System;
using System.IO;
using NntpApp.util;

namespace NntpApp.nntp.chat {
	public class ChatFileSender {
		public class Status {
			public string Message;
			public bool Error;
			public int Percent;
			public bool Finished;
		}

		private static readonly XResource resources = new XResource("Chat Send File");

		/// <summary>
		/// Status codes read as ints from the server in Run; codes that no branch there matches are
		/// read and ignored.
		/// </summary>
		private const int NoNicknameSet = 1;
		private const int UserNotFound = 2;
		private const int UserOldVersion = 3;
		private const int UserNotOnline = 4;
		private const int Banned = 5;
		private const int Wait = 6;
		private const int Send = 7;
		private const int Receive = 8;
		private const int Cancel = 9;
		private const int TransferNotFound = 10;

		private string Path;
		private string DstUser;
		private long FileSize;
		private long SendBytes;
		private Stream FileStream;
		private string Message = "";
		private bool Error;
		private int Percent;
		private bool Finished;
		/// <summary>
		/// Set by DoCancel, possibly from another thread; it is checked before connecting and
		/// before each server message, not inside a batch of chunks.
		/// </summary>
		protected volatile bool canceled;
		private server.RpcClient rpc;

		public ChatFileSender(string path, string dstUser) {
			this.Path = path;
			this.DstUser = dstUser;
		}
		public void DoCancel() {
			this.canceled = true;
		}
		public void Run() {
			Program.SetLanguage();
			try {
				if(!GetFilesize()) {
					return;
				}
				SetStatus(resources.GetString("status_connect"));
				if(canceled) {
					return;
				}
				if(!ConnectServer()) {
					SetError(resources.GetString("err_connect"));
					return;
				}
				// Connected -> ask for chat room
				rpc.Call("chat_send_file", false);
				// The request carries, in order, the target user, the chat room, the bare file
				// name and the size, and then the server's error check.
				rpc.str.SendString(DstUser);
				rpc.str.SendLong(Settings.ChatRoomID);
				rpc.str.SendString(FileNameUtil.GetFilenameWithoutFolder(Path));
				rpc.str.SendLong(FileSize);
				rpc.CheckError();

				SetStatus(resources.GetString("status_wait"));

				while(!canceled) {
					// Blocks until the server sends the next code, so a local cancel takes effect
					// only after that.
					int status = rpc.str.GetInt();
					if(status == Banned) {
						SetError(resources.GetString("err_banned"));
						return;
					}
					if(status == NoNicknameSet) {
						SetError(resources.GetString("err_nickname"));
						return;
					}
					if(status == UserNotFound) {
						SetError(resources.GetString("err_notfound"));
						return;
					}
					if(status == UserNotOnline) {
						SetError(resources.GetString("err_notonline"));
						return;
					}
					if(status == UserOldVersion) {
						SetError(resources.GetString("err_oldversion"));
						return;
					}
					if(status == Cancel) {
						// A server-side Cancel after all bytes were sent counts as a finished
						// transfer.
						if(SendBytes >= FileSize) {
							// Done!
							SetStatus(resources.GetString("status_finished"));
						}
						else {
							// Send didn't finish before cancel was called
							SetError(resources.GetString("err_cancel"));
						}
						return;
					}
					else if(status == Send) {
						// The server chooses both the chunk size and how many chunks to send in
						// this batch.
						int bufferSize = rpc.str.GetInt();
						int loops = rpc.str.GetInt();
						// A chunk never needs to be larger than what is left of the file
						long remaining = Math.Max(FileSize - SendBytes, 0);
						// The buffer is sized once per Send message. For example, with FileSize
						// 10000, SendBytes 9000 and bufferSize 4096 it holds 1000 bytes; with
						// nothing left it is empty, the read returns 0 and the batch stops.
						byte[] data = new byte[(int)Math.Min(bufferSize, remaining)];
						// Loop
						for(int loop = 0; loop < loops; loop++) {
							// Read data from disk
							int bytes = 0;
							SetStatus(resources.GetString("status_send"));
							try {
								if(FileStream == null) {
									// The file is opened on the first chunk and kept open across
									// Send messages, so each read continues where the last one
									// stopped.
									FileStream = File.OpenRead(Path);
								}
								bytes = StreamUtil.ReadFully(FileStream, data, 0, data.Length);
								if(bytes <= 0) {
									bytes = 0;
								}
							}
							catch(Exception) {
								SetError(resources.GetString("err_file"));
								return;
							}
							// Nothing left to read from the file
							if(bytes == 0) {
								break;
							}
							// Transfer progress
							SendBytes += bytes;
							// Skipping empty files avoids a division by zero; for example, 2500 of
							// 10000 bytes gives 25.
							if(FileSize > 0) {
								int percent = (int)((SendBytes * 100) / FileSize);
								SetProgress(percent);
							}

							// Send data on the stream (without waiting for a reply)
							rpc.str.SendBool(true);
							// Each chunk is preceded by true on the stream.
							rpc.str.SendByteArray(data, 0, bytes);
						}
						// A false marks the end of the batch, including when it stopped early at
						// end of file.
						rpc.str.SendBool(false);
						rpc.str.Flush();
					}
				}
			}
			catch(Exception err) {
				SetError(err.Message);
				AppLog.Log("Send file", err);
			}
			finally {
				// Finished is reported on success, error or exception alike, before the file and
				// the connection are closed.
				SetFinished();
				if(FileStream != null) {
					try {
						FileStream.Close();
					}
					catch(Exception) {}
					FileStream = null;
				}
				DeconnectServer();
			}
		}

		private bool GetFilesize() {
			try {
				if(!File.Exists(Path)) {
					SetError(resources.GetString("err_file"));
					return false;
				}
				FileSize = (new FileInfo(Path)).Length;
				return true;
			}
			catch(Exception e) {
				SetError(resources.GetString("err_file"));
				AppLog.Log("Send File", e);
				return false;
			}
		}

		private void SetError(string msg) {
			SetStatus(msg, true);
		}
		private void SetStatus(string msg) {
			SetStatus(msg, false);
		}
		private void SetStatus(string msg, bool isError) {
			// Listeners are notified only when the message or error flag actually changes.
			if(msg != Message || Error != isError) {
				Message = msg;
				Error = isError;
				StatusChanged();
			}
		}
		private void SetProgress(int percent) {
			// Percent is clamped to 0..100 and reported only when it changes.
			if(percent < 0) percent = 0;
			if(percent > 100) percent = 100;
			if(Percent != percent) {
				Percent = percent;
				StatusChanged();
			}
		}
		private void SetFinished() {
			Finished = true;
			StatusChanged();
		}
		private void StatusChanged() {
			Status status = new Status();
			status.Message = Message;
			status.Error = Error;
			status.Percent = Percent;
			status.Finished = Finished;
			SetStatus(status);
		}

		/// <summary>
		/// Does nothing here; subclasses override it to receive every snapshot.
		/// </summary>
		protected virtual void SetStatus(Status status) {}


		/*
		 * HELPERS
		 * */
		private bool ConnectServer() {
			// Tries to create the connection three times, sleeping one second between attempts but
			// not after the last, and logs each failure.
			int maxRetry = 3;
			for(int retry = 0; retry < maxRetry; retry++) {
				try {
					rpc = new NntpApp.nntp.server.RpcClient(NntpApp.nntp.server.RpcClient.ServerType.Chat);
					return true;
				}
				catch(Exception e) {
					if(retry != maxRetry - 1) {
						System.Threading.Thread.Sleep(1000);
					}
					AppLog.Log("Connect chatserver", e);
				}
			}
			return false;
		}
		private void DeconnectServer() {
			if(rpc != null) {
				try {
					rpc.Close();
					rpc = null;
				}
				catch(Exception) {}
			}
		}
	}
}
