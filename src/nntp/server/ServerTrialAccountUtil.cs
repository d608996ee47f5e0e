namespace NntpApp.nntp.server
{
	/// <summary>
	/// Asks the account service for a trial account for an e-mail address. Returns "OK", an
	/// "error-..." code or the service's own message.
	/// </summary>
	public class ServerTrialAccountUtil
	{
		public static string CreateTestAccount(string email)
		{
			using (RpcClient rpc = new RpcClient(RpcClient.ServerType.Account))
			{
				return rpc.CreateTestAccount(email);
			}
		}
	}
}
