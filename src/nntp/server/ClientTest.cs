/*
 * A singleton that holds test switches for account state and feature limits, set at runtime by
 * command strings of the form "test:name" or "test:name:param". The constructor fills a table that
 * maps names to handlers, then loads the switches from AppConfig, so they persist across runs.
 * Every handler returns true, and when asked only to check it changes nothing, so
 * IsValidTestCommand just reports whether a string names a known command. Otherwise a handler
 * changes fields, persists them with Save and asks AccountStatusUpdater for a refresh. Commands
 * that alter the account also fire the account-changed event.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using NntpApp.util;

namespace NntpApp.nntp.server {
public class ClientTest {
	public static readonly ClientTest Instance = new ClientTest();

	public bool TestAccountStatus = false;
	public AccountStatusEnum AccountStatus = AccountStatusEnum.OK;
	public bool TestNoFlatrate = false;
	public bool TestNoAdmin = false;
	public bool TestNoNet = false;
	public bool TestNoRename = false;
	public bool TestFreezoneAdmin = false;
	public bool TestTrialAccount = false;

	/// <summary>
	/// Field initializers run before this body, so cmds already exists here even though it is
	/// declared below.
	/// </summary>
	private ClientTest() {
		cmds["reset"] = new TestCmd(CmdReset);
		cmds["account_ok"] = new TestCmd(delegate(String param, bool checkOnly) {
			return CmdSetAccountStatus(AccountStatusEnum.OK, param, checkOnly);
		});
		cmds["account_disabled"] = new TestCmd(delegate(String param, bool checkOnly) {
			return CmdSetAccountStatus(AccountStatusEnum.Disabled, param, checkOnly);
		});
		cmds["account_not_found"] = new TestCmd(delegate(String param, bool checkOnly) {
			return CmdSetAccountStatus(AccountStatusEnum.NotExists, param, checkOnly);
		});
		cmds["account_limit"] = new TestCmd(delegate(String param, bool checkOnly) {
			return CmdSetAccountStatus(AccountStatusEnum.DownloadLimit, param, checkOnly);
		});
		cmds["no_flatrate"] = new TestCmd(CmdNoFlatrate);
		cmds["no_admin"] = new TestCmd(CmdNoAdmin);
		cmds["no_net"] = new TestCmd(CmdNoNet);
		cmds["no_rename"] = new TestCmd(CmdNoRename);
		cmds["trial_account"] = new TestCmd(CmdTrialAccount);
		cmds["trial_expired"] = new TestCmd(CmdTrialExpired);
		cmds["update_account"] = new TestCmd(CmdUpdateAccount);
		cmds["freezone_admin"] = new TestCmd(CmdFreezoneAdmin);
		cmds["reset_filter_info"] = new TestCmd(CmdResetFilterInfo);
		cmds["provider_info"] = new TestCmd(CmdProviderInfo);
		// The "@" prefix marks a command that takes a parameter. RunTestCommand adds it when a
		// second colon is present, so "test:serverlist:x" reaches this entry and "test:serverlist"
		// does not.
		cmds["@serverlist"] = new TestCmd(CmdServerList);
		Load();
	}

	private readonly Dictionary<String, TestCmd> cmds = new Dictionary<String, TestCmd>();

	/// <summary>
	/// A handler receives the text after the second colon, or null, and whether it should only
	/// validate.
	/// </summary>
	private delegate bool TestCmd(String param, bool checkOnly);

	public bool IsValidTestCommand(String cmd) {
		return RunTestCommand(cmd, true);
	}

	public bool RunTestCommand(String cmd) {
		return RunTestCommand(cmd, false);
	}

	private bool RunTestCommand(String cmd, bool checkOnly) {
		try {
			// A null cmd throws here and, like any exception from a handler, ends in the catch
			// with a false result.
			if (!cmd.StartsWith("test:")) {
				return false;
			}
			cmd = cmd.Substring("test:".Length);
			String param = null;
			int i = cmd.IndexOf(':');
			if (i != -1) {
				// Only the first colon after the prefix splits the string, so the parameter may
				// itself contain colons.
				param = cmd.Substring(i + 1);
				cmd = "@" + cmd.Substring(0, i);
			}

			if (!cmds.ContainsKey(cmd)) {
				return false;
			}
			return cmds[cmd](param, checkOnly);
		} catch (Exception ex) {
			AppLog.Log(ex);
			return false;
		}
	}

	private bool CmdReset(String param, bool checkOnly) {
		if (!checkOnly) {
			TestAccountStatus = false;
			// Resets every switch to the same default that Load uses when a key is missing, then
			// fires the account-changed event.
			AccountStatus = AccountStatusEnum.OK;
			TestNoFlatrate = false;
			TestNoAdmin = false;
			TestNoNet = false;
			TestNoRename = false;
			TestFreezoneAdmin = false;
			TestTrialAccount = false;
			UpdateStatus(true);
			Save();
		}
		return true;
	}

	private bool CmdSetAccountStatus(AccountStatusEnum status, String param, bool checkOnly) {
		if (!checkOnly) {
			TestAccountStatus = true;
			AccountStatus = status;
			Save();
			UpdateStatus();
		}
		return true;
	}

	private bool CmdNoFlatrate(String param, bool checkOnly) {
		if (!checkOnly) {
			TestNoFlatrate = true;
			Save();
			UpdateStatus();
		}
		return true;
	}

	private bool CmdNoAdmin(String param, bool checkOnly) {
		if (!checkOnly) {
			TestNoAdmin = true;
			// No-admin and freezone-admin clear each other, so each of these two commands leaves
			// only one of them set.
			TestFreezoneAdmin = false;
			Save();
			UpdateStatus();
		}
		return true;
	}

	private bool CmdFreezoneAdmin(String param, bool checkOnly) {
		if (!checkOnly) {
			TestNoAdmin = false;
			TestFreezoneAdmin = true;
			Save();
			UpdateStatus();
		}
		return true;
	}

	private bool CmdNoNet(String param, bool checkOnly) {
		if (!checkOnly) {
			TestNoNet = true;
			Save();
			UpdateStatus();
		}
		return true;
	}

	private bool CmdNoRename(String param, bool checkOnly) {
		if (!checkOnly) {
			TestNoRename = true;
			Save();
			UpdateStatus();
		}
		return true;
	}

	private bool CmdTrialAccount(String param, bool checkOnly) {
		if (!checkOnly) {
			TestTrialAccount = true;
			Save();
			UpdateStatus(true);
		}
		return true;
	}

	private bool CmdTrialExpired(String param, bool checkOnly) {
		if (!checkOnly) {
			TestTrialAccount = true;
			TestAccountStatus = true;
			// Sets the trial flag and an explicit account status together, so one command
			// simulates an expired trial.
			AccountStatus = AccountStatusEnum.TrialExpired;
			Save();
			UpdateStatus(true);
		}
		return true;
	}

	private bool CmdUpdateAccount(String param, bool checkOnly) {
		if (!checkOnly) {
			// Changes no switch. It only forces a status refresh and the account-changed event.
			UpdateStatus(true);
		}
		return true;
	}

	private bool CmdResetFilterInfo(String param, bool checkOnly) {
		if (!checkOnly) {
			AppConfig.Instance.SetFilterInfoSeen(false);
			AppConfig.Instance.Save();
		}
		return true;
	}

	private bool CmdProviderInfo(String param, bool checkOnly) {
		if (!checkOnly) {
			ThreadUtil.StartThread("ProviderInfo", delegate() {
				// Runs on a background thread after a half-second pause, so the command returns
				// before the provider info is shown.
				Thread.Sleep(500);
				AppCommands.Instance.ShowProviderInfo();
			});
		}
		return true;
	}

	private bool CmdServerList(String param, bool checkOnly) {
		if (!checkOnly) {
			// An empty or missing parameter passes null instead of an empty string.
			AppConfig.Instance.SetServerList(StringUtil.IsEmpty(param) ? null : param);
		}
		return true;
	}

	private void UpdateStatus() {
		UpdateStatus(false);
	}

	private void UpdateStatus(bool accountChanged) {
		// The status is refreshed right away, and the event is fired only when the caller passes
		// true.
		AccountStatusUpdater.Instance.UpdateStatusNow();
		if (accountChanged) {
			AppEvents.FireAccountChanged();
		}
	}

	private void Load() {
		AppConfig config = AppConfig.Instance;
		TestAccountStatus = config.GetBool("test_TestAccountStatus", false);
		// The status is stored as its integer value, which matches the cast in Save.
		AccountStatus = (AccountStatusEnum) config.GetInt("test_AccountStatus", (int) AccountStatusEnum.OK);
		TestNoFlatrate = config.GetBool("test_NoFlatrate", false);
		TestNoAdmin = config.GetBool("test_NoAdmin", false);
		TestNoNet = config.GetBool("test_NoNet", false);
		TestNoRename = config.GetBool("test_NoRename", false);
		TestFreezoneAdmin = config.GetBool("test_FreezoneAdmin", false);
		TestTrialAccount = config.GetBool("test_TrialAccount", false);
	}

	private void Save() {
		AppConfig config = AppConfig.Instance;
		config.SetBool("test_TestAccountStatus", TestAccountStatus);
		config.Set("test_AccountStatus", (int) AccountStatus);
		config.SetBool("test_NoFlatrate", TestNoFlatrate);
		config.SetBool("test_NoAdmin", TestNoAdmin);
		config.SetBool("test_NoNet", TestNoNet);
		config.SetBool("test_NoRename", TestNoRename);
		config.SetBool("test_FreezoneAdmin", TestFreezoneAdmin);
		config.SetBool("test_TrialAccount", TestTrialAccount);
		// Every switch is written together, so each command persists the whole state and not just
		// the field it changed.
		config.Save();
	}
}
}
