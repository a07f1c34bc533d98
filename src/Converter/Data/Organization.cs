using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Converter.Data
{
    /// <summary>
    /// An organisation as a change script names it. AppLevel is the name of a level (Top, Middle,
    /// Down); ParentCode is empty for a top-level organisation.
    /// </summary>
    public class Organization
    {
        public Guid Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string AppLevel { get; set; }
        public string ParentCode { get; set; }
        public List<Organization> Children { get; set; }

        public Organization()
        {
            Children = new List<Organization>();
        }

        /// <summary>
        /// Reads the attributes of any element, and its Organization child elements as Children.
        /// </summary>
        public static Organization Parse(XElement e)
        {
            return new Organization
                {
                    Id = new Guid(e.Attribute("Id").Value),
                    Code = (string)e.Attribute("Code"),
                    Name = (string)e.Attribute("Name"),
                    AppLevel = (string)e.Attribute("AppLevel"),
                    ParentCode = (string)e.Attribute("ParentCode"),
                    Children = e.Elements("Organization").Select(Parse).ToList()
                };
        }

        public XElement ToXElement(string nodeName = "Organization")
        {
            var e = new XElement(nodeName, new XAttribute("Id", Id));
            if (Code != null) e.Add(new XAttribute("Code", Code));
            if (Name != null) e.Add(new XAttribute("Name", Name));
            if (AppLevel != null) e.Add(new XAttribute("AppLevel", AppLevel));
            if (ParentCode != null) e.Add(new XAttribute("ParentCode", ParentCode));
            foreach (var child in Children)
                e.Add(child.ToXElement());
            return e;
        }
    }

    /// <summary>
    /// An organisation before and after an edit.
    /// </summary>
    public class OrganizationPair
    {
        public Organization OrganizationFrom { get; set; }
        public Organization OrganizationTo { get; set; }

        public static OrganizationPair Parse(XElement e)
        {
            return new OrganizationPair
                {
                    OrganizationFrom = Organization.Parse(e.Element("OrganizationFrom")),
                    OrganizationTo = Organization.Parse(e.Element("OrganizationTo"))
                };
        }

        public XElement ToXElement()
        {
            return new XElement("OrganizationPair", OrganizationFrom.ToXElement("OrganizationFrom"), OrganizationTo.ToXElement("OrganizationTo"));
        }
    }
}
