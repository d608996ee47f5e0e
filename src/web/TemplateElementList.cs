/*
 * Composite element that prints its children in insertion order into the same context; null
 * children are dropped when added.
 */
using System.Collections.Generic;

namespace NntpApp.web
{
    public class TemplateElementList: WebElement
    {
        private List<WebElement> elements = new List<WebElement>();

        public void Add(WebElement el)
        {
            if (el != null)
                elements.Add(el);
        }

        public override void Print(WebContext ctx)
        {
            foreach (var el in elements)
                el.Print(ctx);
        }
    }
}
