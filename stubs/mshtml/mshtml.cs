// Stands in for the Microsoft HTML object library (mshtml): the DOM interfaces and members that
// Renderers.HTMLUserControl calls on the WPF WebBrowser's document. Declarations only.
using System.Collections;

namespace mshtml
{
    public interface IHTMLElementCollection : IEnumerable
    {
        int length { get; }
    }

    public interface IHTMLDOMNode
    {
        IHTMLDOMNode appendChild(IHTMLDOMNode newChild);
    }

    public interface IHTMLElement
    {
        string innerText { get; set; }
        string innerHTML { get; set; }
        string className { get; set; }
        IHTMLElement parentElement { get; }
    }

    public interface IHTMLElement2
    {
        IHTMLElementCollection getElementsByTagName(string v);
    }

    /// <summary>
    /// This HTMLDocument declares only body, documentElement and createElement, while the mshtml
    /// interface of that name declares many more DOM members.
    /// </summary>
    public interface HTMLDocument
    {
        IHTMLElement body { get; }
        IHTMLElement documentElement { get; }
        IHTMLElement createElement(string eTag);
    }

    public interface HTMLBody : IHTMLElement, IHTMLElement2, IHTMLDOMNode
    {
    }

    public interface HTMLTable : IHTMLElement, IHTMLDOMNode
    {
    }

    public interface HTMLTableSection : IHTMLElement, IHTMLDOMNode
    {
    }

    public interface HTMLTableRow : IHTMLElement, IHTMLElement2, IHTMLDOMNode
    {
        IHTMLElementCollection cells { get; }
    }

    public interface HTMLTableCell : IHTMLElement, IHTMLDOMNode
    {
    }
}
