/*
 * Base for anything that renders itself into a WebContext.
 */
namespace NntpApp.web
{
    public abstract class WebElement
    {
        public abstract void Print(WebContext ctx);
    }
}
