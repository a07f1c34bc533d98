using System.Xml.Linq;

namespace Contracts
{
    /// <summary>
    /// An object that writes itself as one XML element, which its own Parse reads back.
    /// </summary>
    public interface IToXElement
    {
        XElement ToXElement();
    }
}
