using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Converter.Data;

namespace LocalStorage
{
    /// <summary>
    /// The change scripts of the storage.
    /// </summary>
    public class Scripts
    {
        /// <summary>
        /// The scripts received and carried out, in that order.
        /// </summary>
        public List<Script> Receive { get; private set; }

        public Scripts()
        {
            Receive = new List<Script>();
        }

        /// <summary>
        /// A missing element gives an empty list.
        /// </summary>
        public static Scripts Parse(XElement e)
        {
            var result = new Scripts();
            if (e != null && e.Element("Receive") != null)
                result.Receive.AddRange(e.Element("Receive").Elements("Script").Select(Script.Parse));
            return result;
        }

        public XElement ToXElement()
        {
            return new XElement("Scripts", new XElement("Receive", Receive.Select(a => a.ToXElement())));
        }
    }
}
