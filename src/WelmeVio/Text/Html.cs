using System.Collections.Generic;
using System.Linq;

using WelmeVio.Functional;

namespace WelmeVio.Text
{
    /// <summary>
    /// Builds HTML documents from typed pieces: the type parameter says where a piece may stand
    /// (a TableCell only in a row, a TableRow only in a table, a HeadElement only in the head).
    /// Text is written as given, so entities such as "&amp;nbsp;" pass through.
    /// </summary>
    public static class Html
    {
        private class Text : IHtml<Any>
        {
            private readonly string text;

            public Text(string text)
            {
                this.text = text ?? string.Empty;
            }

            public bool IsEmpty
            {
                get { return text.Length == 0; }
            }

            public PrettyPrinter PrettyPrint()
            {
                return PrettyPrinter.Line(text);
            }
        }

        private class Group<T> : IHtml<T> where T : Any
        {
            private readonly IHtml[] parts;

            public Group(IEnumerable<IHtml> parts)
            {
                this.parts = parts.ToArray();
            }

            public bool IsEmpty
            {
                get { return parts.All(part => part.IsEmpty); }
            }

            public PrettyPrinter PrettyPrint()
            {
                return PrettyPrinter.Concat(parts);
            }
        }

        private class Element<T> : IElement<T>, IElement where T : Any
        {
            private readonly string tag;
            private readonly IHtml content;
            private readonly List<KeyValuePair<string, string>> attributes = new List<KeyValuePair<string, string>>();

            public Element(string tag, IHtml content)
            {
                this.tag = tag;
                this.content = content;
            }

            public bool IsEmpty
            {
                get { return false; }
            }

            public IElement<T> Attr(string attrName, string attrValue)
            {
                attributes.Add(new KeyValuePair<string, string>(attrName, attrValue));
                return this;
            }

            public PrettyPrinter PrettyPrint()
            {
                string open = tag + string.Concat(attributes.Select(a => string.Format(" {0}=\"{1}\"", a.Key, a.Value)));
                if (content == null)
                {
                    return PrettyPrinter.Line("<" + open + " />");
                }
                return PrettyPrinter.Line("<" + open + ">") + content.PrettyPrint().Indent() + PrettyPrinter.Line("</" + tag + ">");
            }
        }

        private static IElement<T> Make<T>(string tag, IHtml content) where T : Any
        {
            return new Element<T>(tag, content);
        }

        public static IHtml<Any> text(string text)
        {
            return new Text(text);
        }

        public static IHtml group(params IHtml[] parts)
        {
            return new Group<Any>(parts);
        }

        public static IHtml group(IEnumerable<IHtml> parts)
        {
            return new Group<Any>(parts);
        }

        public static IHtml<T> group<T>(params IHtml<T>[] parts) where T : Any
        {
            return new Group<T>(parts);
        }

        public static IHtml<T> group<T>(IEnumerable<IHtml<T>> parts) where T : Any
        {
            return new Group<T>(parts);
        }

        /// <summary>Sets the element's class attribute; also callable as element.Class(name).</summary>
        public static IElement<T> Class<T>(this IElement<T> element, string className) where T : Any
        {
            return element.Attr("class", className);
        }

        public static IElement<Anchor> href(IElement<Anchor> anchor, string url)
        {
            return anchor.Attr("href", url);
        }

        public static IElement html(IHtml<Head> head, IHtml<Body> body)
        {
            return new Element<Any>("html", group(head, body));
        }

        public static IElement<Head> head(IHtml<HeadElement> content) { return Make<Head>("head", content); }
        public static IElement<HeadElement> title(IHtml content) { return Make<HeadElement>("title", content); }
        public static IElement<HeadElement> style(IHtml content) { return Make<HeadElement>("style", content); }
        public static IElement<Body> body(IHtml content) { return Make<Body>("body", content); }
        public static IElement<Any> table(IHtml<TableRow> rows) { return Make<Any>("table", rows); }
        public static IElement<TableRow> tr(IHtml<TableCell> cells) { return Make<TableRow>("tr", cells); }
        public static IElement<TableCell> td(IHtml content) { return Make<TableCell>("td", content); }
        public static IElement<TableCell> th(IHtml content) { return Make<TableCell>("th", content); }
        public static IElement<Any> ul(IHtml<ListItem> items) { return Make<Any>("ul", items); }
        public static IElement<ListItem> li(IHtml content) { return Make<ListItem>("li", content); }
        public static IElement<Anchor> a(IHtml content) { return Make<Anchor>("a", content); }
        public static IElement<Any> p(IHtml content) { return Make<Any>("p", content); }
        public static IElement<Any> div(IHtml content) { return Make<Any>("div", content); }
        public static IElement<Any> span(IHtml content) { return Make<Any>("span", content); }
        public static IElement<Any> em(IHtml content) { return Make<Any>("em", content); }
        public static IElement<Any> strong(IHtml content) { return Make<Any>("strong", content); }
        public static IElement<Any> h3(IHtml content) { return Make<Any>("h3", content); }

        public static IElement<Any> img(string src)
        {
            return Make<Any>("img", null).Attr("src", src);
        }
    }
}
