/*
 * Interfaces for HTML values: each reports IsEmpty and can be pretty-printed, and typed elements
 * add Attr, which returns the element so calls chain.
 */
using WelmeVio.Functional;


namespace WelmeVio.Text {
public interface IElement<out T> : IHtml<T>, IHtml, IPrettyPrintable where T : Any {
	IElement<T> Attr(string attrName, string attrValue);
}
public interface IHtml<out T> : IHtml where T : Any {
}
public interface IElement : IHtml {
}
public interface IHtml : IPrettyPrintable {
	bool IsEmpty { get; }
}
}
