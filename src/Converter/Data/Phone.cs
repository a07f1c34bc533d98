using System.Xml.Linq;

namespace Converter.Data
{
    /// <summary>
    /// A phone number of an organisation; Type is one of the settings' PhoneTypes.
    /// </summary>
    public class Phone
    {
        public string Type { get; set; }
        public string Number { get; set; }

        public static Phone Parse(XElement e)
        {
            return new Phone { Type = (string)e.Attribute("Type"), Number = (string)e.Attribute("Number") };
        }

        public Phone Clone()
        {
            return new Phone { Type = Type, Number = Number };
        }

        public XElement ToXElement()
        {
            return new XElement("Phone", new XAttribute("Type", Type ?? ""), new XAttribute("Number", Number ?? ""));
        }
    }
}
