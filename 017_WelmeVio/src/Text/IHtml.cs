using WelmeVio.Functional;


namespace WelmeVio.Text {
public interface IElement<out T> : IHtml<T>, IHtml, IPrettyPrintable where T : Any {
	IElement<T> Attr(string attrName, string attrValue);
}
public interface IHtml : IPrettyPrintable {
	bool IsEmpty { get; }
}
}
