using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Converter.Data
{
    /// <summary>
    /// A member of an organisation's list as it was sent, with the time it was first stored.
    /// </summary>
    public class OrgMember
    {
        public Guid Id { get; set; }
        public DateTime? StartedAt { get; set; }

        /// <summary>
        /// Reads the OrgMember elements among the given ones; a missing Id throws.
        /// </summary>
        public static IEnumerable<OrgMember> Parse(IEnumerable<XElement> items)
        {
            return items.Where(e => e.Name == "OrgMember")
                        .Select(e => new OrgMember { Id = new Guid(e.Attribute("Id").Value), StartedAt = (DateTime?)e.Attribute("StartedAt") })
                        .ToList();
        }

        /// <summary>
        /// Applies the change to this member.
        /// </summary>
        public void Make(Action<OrgMember> action)
        {
            action(this);
        }

        public OrgMember Clone()
        {
            return new OrgMember { Id = Id, StartedAt = StartedAt };
        }

        public XElement ToXElement()
        {
            var e = new XElement("OrgMember", new XAttribute("Id", Id));
            if (StartedAt.HasValue)
                e.Add(new XAttribute("StartedAt", StartedAt.Value));
            return e;
        }
    }

    /// <summary>
    /// Two members are the same when their ids are equal.
    /// </summary>
    public class OrgMemberComparer : IEqualityComparer<OrgMember>
    {
        public bool Equals(OrgMember x, OrgMember y)
        {
            return x.Id == y.Id;
        }

        public int GetHashCode(OrgMember obj)
        {
            return obj.Id.GetHashCode();
        }
    }
}
