using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Contracts;
using Converter.Data;
using Shared.Base;

namespace MonitoringInput.Dictionary
{
    /// <summary>
    /// Выгруженный OrgMember
    /// </summary>
    public class OrgMembersStorageItem : BasePropertyChanged, IToXElement
    {
        #region Поля, свойства
        private static object __locker = new object();

        private Guid _id;
        /// <summary>
        /// Ид
        /// </summary>
        public Guid Id { get { return _id; } set { _id = value; RaisePropertyChanged("Id"); } }

        private string _code;
        /// <summary>
        /// Код НОР
        /// </summary>
        public string Code { get { return _code; } set { _code = value; RaisePropertyChanged("Code"); } }

        private ObservableCollection<OrgMember> _orgMembers;
        /// <summary>
        /// Коллекция OrgMembers
        /// </summary>
        public ObservableCollection<OrgMember> OrgMembers { get { return _orgMembers; } set { _orgMembers = value; RaisePropertyChanged("OrgMembers"); } }

        #endregion

        #region OrgMembersStorageItem
        /// <summary>
        /// Конструктор
        /// </summary>
        private OrgMembersStorageItem()
        {
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="id">Ид выгрузки</param>
        /// <param name="code">Код НОР</param>
        /// <param name="orgMember">Коллекция OrgMembers</param>
        public OrgMembersStorageItem(Guid id, string code, IEnumerable<OrgMember> orgMember)
        {
            this.Id = id;
            this.Code = code;

            // A null collection leaves OrgMembers null. ToXElement then writes no OrgMembers
            // element, and Merge would throw on it; a Clone of it has an empty collection.
            if (orgMember != null)
            {
                this.OrgMembers = new ObservableCollection<OrgMember>();
                foreach (var item in orgMember)
                    this.OrgMembers.Add(item.Clone());
            }
        }
        #endregion

        #region Merge
        /// <summary>
        /// Объединить
        /// </summary>
        /// <param name="orgMembers">Коллекция OrgMember</param>
        public void Merge(IEnumerable<OrgMember> orgMembers)
        {
            // Only incoming members absent by OrgMemberComparer are added, and existing members
            // are left as stored. Except also drops duplicates within the incoming set.
            var comparer = new OrgMemberComparer();
            var newItems = orgMembers.Except(OrgMembers, comparer);
            foreach (var item in newItems)
            {
                // The start time is stamped through Make on the incoming item before the clone is
                // taken, so the stored copy carries it.
                item.Make(a =>
                    {
                        a.StartedAt = DateTime.Now;
                    });
                
                OrgMembers.Add(item.Clone());
            }
        }
        #endregion

        #region Clone
        /// <summary>
        /// Сделать клона
        /// </summary>
        /// <returns></returns>
        public OrgMembersStorageItem Clone()
        {
            // Deep copy: each member is cloned, so editing the clone never touches this item.
            // An item without members (null OrgMembers) gives a clone with an empty collection.
            var item = new OrgMembersStorageItem
                           {
                               Code = Code,
                               Id = Id,
                               OrgMembers = new ObservableCollection<OrgMember>()
                           };

            if (this.OrgMembers != null)
                foreach (var orgMember in this.OrgMembers)
                    item.OrgMembers.Add(orgMember.Clone());

            return item;
        }
        #endregion

        #region ToXElement
        /// <summary>
        /// В формат xml
        /// </summary>
        public XElement ToXElement()
        {
            var elm = new XElement("OrgMembersStorageItem");
            elm.Add(new XAttribute("Id", this.Id.ToString()));
            elm.Add(new XAttribute("Code", this.Code));

            if (OrgMembers != null)
            {
                var orgMembersElm = new XElement("OrgMembers");
                foreach (var item in OrgMembers)
                    orgMembersElm.Add(item.ToXElement());

                elm.Add(orgMembersElm);
            }
            
            return elm;
        }
        #endregion

        #region Parse
        /// <summary>
        /// Parse
        /// </summary>
        /// <param name="e">Xml</param>
        public static OrgMembersStorageItem Parse(XElement e)
        {
            lock (__locker)
            {
                // An element with another name yields null, and the list overload adds that null
                // as it is.
                if (e.Name != "OrgMembersStorageItem")
                    return null;

                var res = new OrgMembersStorageItem();

                if (e.Attribute("Code") != null)
                    res.Code = e.Attribute("Code").Value;

                // A missing Id leaves the default Guid. A malformed value throws from the Guid
                // constructor.
                if (e.Attribute("Id") != null)
                    res.Id = new Guid(e.Attribute("Id").Value);

                // Without an OrgMembers element, OrgMembers stays null rather than empty.
                if (e.Element("OrgMembers") != null)
                {
                    res.OrgMembers = new ObservableCollection<OrgMember>();
                    var items = OrgMember.Parse(e.Element("OrgMembers").Elements("OrgMember"));
                    foreach (var item in items)
                        res.OrgMembers.Add(item.Clone());
                }
            
                return res;
            }
        }

        /// <summary>
        /// Parse
        /// </summary>
        /// <param name="items">Xml элементы</param>
        public static IEnumerable<OrgMembersStorageItem> Parse(IEnumerable<XElement> items)
        {
            lock (__locker)
            {
                var res = new List<OrgMembersStorageItem>();

                foreach (var item in items)
                {
                    res.Add(Parse(item));
                }

                return res;
            }
        }
        #endregion
    }
}
