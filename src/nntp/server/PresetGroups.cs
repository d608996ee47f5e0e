using System.Collections.Generic;
using NntpApp.util;

namespace NntpApp.nntp.server
{
	/// <summary>
	/// The newsgroups the server suggests for preset categories.
	/// </summary>
	public class PresetGroups
	{
		public static readonly PresetGroups Instance = new PresetGroups();

		private PresetGroups()
		{
		}

		/// <summary>
		/// At most max groups for each category ID.
		/// </summary>
		public Map<int, List<Newsgroup>> Get(List<int> categoryIDs, int max)
		{
			Map<int, List<ServerGroup>> groups;
			using (RpcClient rpc = new RpcClient(RpcClient.ServerType.NGDATABASE))
			{
				groups = rpc.GetPresetGroups(categoryIDs, max);
			}
			Map<int, List<Newsgroup>> result = new Map<int, List<Newsgroup>>();
			foreach (int id in groups.Keys)
			{
				result[id] = ServerGroup.ToNewsgroup(groups[id]);
			}
			return result;
		}
	}
}
