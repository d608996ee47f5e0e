using NntpApp.nntp.server;
using NntpApp.nntp;
using ServerType = NntpApp.nntp.server.RpcClient.ServerType;

namespace NntpApp.nntp {
    /// <summary>
    /// Fixed host names for each backend, plus the mapping from RPC request type to host.
    /// </summary>
    public class ZalraDorSettings {

        public const string SearchServer = "search.newsclient.example";
        public const string ChatServer = "chat.newsclient.example";
        public const string EditServer = "edit.newsclient.example";
        public const string UploadServer = "upload.newsclient.example";
        public const string ThumbnailServer = "pix.newsclient.example";
        public const string UpdateServer = "update.newsclient.example";


        /// <summary>
        /// "host:port" in this environment variable points every backend call there.
        /// </summary>
        public const string BackendVariable = "ZALRADOR_BACKEND";

        static bool GetBackend(out string host, out int port) {
            string value = System.Environment.GetEnvironmentVariable(BackendVariable);
            int colon = value == null ? -1 : value.LastIndexOf(':');
            host = colon > 0 ? value.Substring(0, colon) : null;
            port = colon > 0 ? util.StringUtil.ToInt(value.Substring(colon + 1), 0) : 0;
            if (host != null && port <= 0)
                throw new System.Exception(BackendVariable + " must be host:port, not " + value);
            return host != null;
        }

        /// <summary>
        /// A backend host named in the code, or the one the environment variable gives.
        /// </summary>
        public static string GetHost(string host) {
            string backend;
            int port;
            return GetBackend(out backend, out port) ? backend : host;
        }

        /// <summary>
        /// Every type uses port 443. Types not listed fall back to the search host, so new types
        /// need a case here to go elsewhere. The environment variable overrides them all.
        /// </summary>
        public static void GetRpcServerForType(ServerType type, out string server, out int port) {
            if (GetBackend(out server, out port))
                return;
            port = 443;
            switch (type) {
            case ServerType.Search:
            // Bookmark checks go to the search host.
            case ServerType.Bookmark:
                server = SearchServer;
                break;
            case ServerType.Edit:
            case ServerType.Comment:
                server = EditServer;
                break;
            case ServerType.Upload:
            case ServerType.UploadAuthorize:
                server = UploadServer;
                break;
            case ServerType.Chat:
            case ServerType.Statistics:
                server = ChatServer;
                break;
            case ServerType.Thumbnail:
            case ServerType.ThumbnailCategoryDispatcher:
                server = ThumbnailServer;
                break;
            case ServerType.Update:
            case ServerType.Account:
                server = UpdateServer;
                break;
            default:
                server = SearchServer;
                break;
            }
        }
    }
}
