/*
 * Runs a singleton background thread that keeps the account status current. Each 5-second loop
 * pass calls DoUpdateStatus, which builds a status text through GetStatus and hands it to
 * ServerStatus, then closes old pooled connections when no volume is left. GetStatus asks the
 * server for fresh status only when CheckTime finds that the interval chosen by GetUpdateTimeSpan
 * has passed. Otherwise it works from the fields set by the last RequestStatusFromServer.
 * Account-change events and UpdateStatusNow clear the last-update time and wake the loop, so a
 * request happens on the next pass.
 */
using System;
using System.Threading;
using NntpApp.util;
using NntpApp.nntp.server;

namespace NntpApp.nntp
{

	public class AccountStatusUpdater
	{
		public static XResource resources = new XResource("Account Status");
		public static readonly AccountStatusUpdater Instance = new AccountStatusUpdater();

		TimeSpan IntervalUpdateLocal = new TimeSpan(0, 0, 5);
		TimeSpan IntervalUpdateServerError = new TimeSpan(0, 5, 0);
		TimeSpan IntervalUpdateServerDownload = new TimeSpan(0, 30, 0);
		TimeSpan IntervalUpdateServerIdle = new TimeSpan(0, 90, 0);

		TimeSpan IntervalUpdateServerInitial = new TimeSpan(0, 1, 0);

		bool AccountStatusAvailable = false;
		DateTime AccountStatusUpdated = DateTime.MinValue;

		/// <summary>
		/// Remaining volume in bytes, or -1 when unknown; GetUpdateTimeSpan and DoUpdateStatus
		/// treat -1 like an empty account.
		/// </summary>
		long AccountBytesLeft = -1;
		long LastBytes = 0;
		AccountStatusEnum AccountStatus = AccountStatusEnum.OtherError;

		/// <summary>
		/// Set by the file-downloaded event and cleared on each GetStatus pass once an account is
		/// configured, so it marks only downloads since the previous pass.
		/// </summary>
		bool articleDownloaded = false;

		private AccountStatusUpdater()
		{
			AppEvents.AccountChanged += new AccountChangedHandler(AppEvents_AccountChanged);
			AppEvents.FileDownloaded += new FileDownloadedHandler(AppEvents_FileDownloaded);
			// The thread starts from the constructor, so it runs as soon as Instance is first
			// touched; the empty Init exists to trigger that.
			ThreadUtil.StartThread("AccountStatus", new ThreadStart(Run));
		}

		public void Init() {}

		public void SetAccountBytesLeft(long bytes)
		{
			this.AccountBytesLeft = bytes;
		}

		public long GetAccountBytesLeft()
		{
			return AccountBytesLeft;
		}

		public bool IsAccountDisabled 
		{
			get {
				return AccountStatusAvailable && 
					(AccountStatus == AccountStatusEnum.Disabled || 
					AccountStatus == AccountStatusEnum.TrialExpired);
			}
		}

		public bool DownloadLimitReached
		{
			get {
				return AccountStatusAvailable && 
					AccountStatus == AccountStatusEnum.DownloadLimit;
			}
		}

		public bool IsAccountOK 
		{
			get {
				return AccountStatusAvailable && AccountStatus == AccountStatusEnum.OK;
			}
		}

		public void Run()
		{
			try 
			{
				for (;;)
				{
					DoUpdateStatus();
					lock (this) 
					{
						Monitor.Wait(this, IntervalUpdateLocal);
					}
				}
			}
			catch (Exception ex)
			{
				// An exception reaching here ends the loop, and the thread with it.
				AppLog.Log(ex);
			}
		}

		void DoUpdateStatus()
		{
			try 
			{
				ServerStatus.Instance.SetAccountStatus(GetStatus());
			}
			catch (Exception ex)
			{
				AppLog.Log(ex);
			}
			// This is a separate try, so a failure while building the status text does not skip
			// this step.
			try
			{
				// close old connections when no volume is left
				if (AccountBytesLeft <= 0) 
				{
					NntpConnectionPool.Instance.CloseOldConnections(TimeSpan.FromMinutes(3), true, false, false);
				}
			}
			catch (Exception ex) 
			{
				AppLog.Log(ex);
			}
		}

		/// <summary>
		/// Picks the request interval by priority. No status yet gives 1 minute; a non-OK status or
		/// volume at or below zero gives 5 minutes; a download since the last pass gives 30
		/// minutes; otherwise 90 minutes.
		/// </summary>
		TimeSpan GetUpdateTimeSpan()
		{
			if (!AccountStatusAvailable) return IntervalUpdateServerInitial;
			if (AccountStatus != AccountStatusEnum.OK || AccountBytesLeft <= 0) return IntervalUpdateServerError;
			if (articleDownloaded) return IntervalUpdateServerDownload;
			return IntervalUpdateServerIdle;
		}

		string GetStatus()
		{
			// The request runs before the configuration check, so an unconfigured install still
			// contacts the anonymous server.
			if (CheckTime(GetUpdateTimeSpan())) 
			{
				RequestStatusFromServer();
			}
			if (!AppConfig.Instance.IsAccountConfigured())
			{
				return resources["not_configured"];
			}
			articleDownloaded = false;
			if (AccountStatus == AccountStatusEnum.DownloadLimit) 
			{
				DownloadLimitUtil.Instance.DownloadLimitReached();
			}
			if (!AccountStatusAvailable || AccountStatus == AccountStatusEnum.OtherError) 
			{
				return resources["not_connected"];
			} 
			if (AccountStatus == AccountStatusEnum.Disabled || 
				AccountStatus == AccountStatusEnum.TrialExpired) 
			{
				return resources["account_disabled"];
			} 
			if (AccountStatus == AccountStatusEnum.DownloadLimit) 
			{
				return resources["download_limit"];
			} 
			else if (AccountStatus == AccountStatusEnum.InvalidName) 
			{
				return resources["invalid_name"];
			}
			else if (AccountStatus == AccountStatusEnum.PasswordIncorrect) 
			{
				return resources["invalid_pwd"];
			} 
			else if (AccountStatus == AccountStatusEnum.NotExists) 
			{
				return resources["not_exists"];
			} 
			else if (AccountStatus == AccountStatusEnum.OK) 
			{
				// Example: 10,485,760 bytes received now and 8,388,608 on the last pass gives a 2
				// MB delta taken off the volume. The first pass subtracts the whole returned
				// total, because LastBytes starts at 0.
				long recv = NntpProtocol.GetBytesReceived(true, false);
				long delta = recv - LastBytes;
				LastBytes = recv;
				if (delta > 0) 
				{
					AccountBytesLeft -= delta;
				}
				long val = AccountBytesLeft;
				if (val < 0) val = 0;
				// Integer division to MB, clamped at zero: 5,767,168 bytes shows as "5 M".
				return resources["remaining"] + " " + (val / 1024L/1024) + " M";
			}
			return "";
		}

		private void AppEvents_AccountChanged()
		{
			UpdateStatusNow();
		}

		/// <summary>
		/// MinValue makes CheckTime return true, and the pulse cuts the current 5-second wait
		/// short.
		/// </summary>
		public void UpdateStatusNow()
		{
			lock (this) 
			{
				AccountStatusUpdated = DateTime.MinValue;
				Monitor.PulseAll(this);
			}
		}

		void RequestStatusFromServer()
		{
			// Stamped before the call, so a failed request also waits out the next interval
			// instead of retrying on every pass.
			AccountStatusUpdated = DateTime.Now;
			try
			{
				AccountStatusEnum accountStatus;
				long accountBytesLeft;
				bool rename;

				if (AppConfig.Instance.IsAccountConfigured()) 
				{
					using (RpcClient rpc = new RpcClient()) 
					{
						accountStatus = rpc.GetAccountStatus(out accountBytesLeft, out rename);
					}
				}
				else 
				{
					// Without an account, only partner information is fetched. On success the
					// status is set to OK with volume -1 and renaming off.
					using (RpcClient rpc = new RpcClient(RpcClient.ServerType.SearchAnonymous))
					{
						rpc.GetPartnerInfo();
					}
					accountStatus = AccountStatusEnum.OK;
					accountBytesLeft = -1;
					rename = false;
				}

				// The fields change only after the RPC returns; on an exception they keep their
				// old values, and AccountStatusAvailable stays false until a first success.
				AccountStatusAvailable = true;
				AccountStatus = accountStatus;
				AccountBytesLeft = accountBytesLeft;
				Program.RenameAllowed = rename;
				Program.UploadAllowed = rename;
				try 
				{
					AppEvents.FireAccountStatusChanged(accountStatus, accountBytesLeft, rename);
				} 
				catch (Exception ex) 
				{
					AppLog.Log(ex);
				}
			}
			catch (Exception ex)
			{
				AppLog.Log(ex);
			}
		}

		bool CheckTime(TimeSpan interval) 
		{
			if (AccountStatusUpdated == DateTime.MinValue) 
			{
				return true;
			}
			TimeSpan age = DateTime.Now - AccountStatusUpdated;
			// A clock set back by more than a minute also counts as due, since the negative age
			// would otherwise take a long time to reach the interval.
			return age.TotalMinutes < -1 || age >= interval;
		}

		private void AppEvents_FileDownloaded(String path)
		{
			articleDownloaded = true;
		}



	}
}
