using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Converter.Data
{
    /// <summary>
    /// A change script: the kind of data it changes (TargetType) and its steps in order.
    /// </summary>
    public class Script
    {
        public string TargetType { get; set; }
        public List<OrganizationScriptItem> OrganizationScriptItemList { get; set; }

        public Script()
        {
            OrganizationScriptItemList = new List<OrganizationScriptItem>();
        }

        /// <summary>
        /// Each child element of the Script element is one step; an unknown step throws.
        /// </summary>
        public static Script Parse(XElement e)
        {
            return new Script
                {
                    TargetType = (string)e.Attribute("TargetType"),
                    OrganizationScriptItemList = e.Elements().Select(OrganizationScriptItem.Parse).ToList()
                };
        }

        public XElement ToXElement()
        {
            var e = new XElement("Script", new XAttribute("TargetType", TargetType ?? ""));
            foreach (var item in OrganizationScriptItemList)
                e.Add(item.ToXElement());
            return e;
        }
    }

    /// <summary>
    /// One step of a change script, stored as an element named after its type.
    /// </summary>
    public abstract class OrganizationScriptItem
    {
        public static OrganizationScriptItem Parse(XElement e)
        {
            var organizations = e.Elements("Organization").Select(Organization.Parse).ToList();
            switch (e.Name.LocalName)
            {
                case "OrganizationAdd":
                    return new OrganizationAdd { OrganizationList = organizations };
                case "OrganizationDelete":
                    return new OrganizationDelete { OrganizationList = organizations };
                case "OrganizationEdit":
                    return new OrganizationEdit { OrganizationPairList = e.Elements("OrganizationPair").Select(OrganizationPair.Parse).ToList() };
            }
            throw new InvalidOperationException(String.Format("Неизвестный шаг сценария \"{0}\".", e.Name));
        }

        public abstract XElement ToXElement();
    }

    /// <summary>
    /// A step over a list of organisations.
    /// </summary>
    public abstract class OrganizationListScriptItem : OrganizationScriptItem
    {
        public List<Organization> OrganizationList { get; set; }

        protected OrganizationListScriptItem()
        {
            OrganizationList = new List<Organization>();
        }

        public override XElement ToXElement()
        {
            return new XElement(GetType().Name, OrganizationList.Select(o => o.ToXElement()));
        }
    }

    /// <summary>
    /// Adds each organisation under the one its ParentCode names.
    /// </summary>
    public class OrganizationAdd : OrganizationListScriptItem
    {
    }

    /// <summary>
    /// Removes each organisation, found by its code.
    /// </summary>
    public class OrganizationDelete : OrganizationListScriptItem
    {
    }

    /// <summary>
    /// Changes each organisation From into To.
    /// </summary>
    public class OrganizationEdit : OrganizationScriptItem
    {
        public List<OrganizationPair> OrganizationPairList { get; set; }

        public OrganizationEdit()
        {
            OrganizationPairList = new List<OrganizationPair>();
        }

        public override XElement ToXElement()
        {
            return new XElement("OrganizationEdit", OrganizationPairList.Select(p => p.ToXElement()));
        }
    }
}
