using System.Xml.Linq;

namespace Converter.Data
{
    /// <summary>
    /// An e-mail address of an organisation; Type is one of the settings' EmailTypes.
    /// </summary>
    public class Email
    {
        public string Type { get; set; }
        public string Address { get; set; }

        public static Email Parse(XElement e)
        {
            return new Email { Type = (string)e.Attribute("Type"), Address = (string)e.Attribute("Address") };
        }

        public Email Clone()
        {
            return new Email { Type = Type, Address = Address };
        }

        public XElement ToXElement()
        {
            return new XElement("Email", new XAttribute("Type", Type ?? ""), new XAttribute("Address", Address ?? ""));
        }
    }
}
