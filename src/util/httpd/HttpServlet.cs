/*
 * Base request handler; Run does nothing unless a subclass overrides it.
 */
namespace NntpApp.util.httpd
{
    public class HttpServlet
    {
        public HttpServlet()
        {
        }

        public virtual void Run(HttpRequest req, HttpResponse res)
        {
        }
    }
}
